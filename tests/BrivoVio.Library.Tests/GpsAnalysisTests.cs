/*
 * Checks lap and sector analysis by GpsAnalyzeBridge, placing a sector line from a distance along
 * the track, and G-sensor values from GPSGraphGSensorCtrlCompatible. Every case runs on rows from
 * SquareCircuit.LoadRows, whose lap time, speed and line positions are known in advance. Course
 * wraps the circuit's control line and, if asked, its three sectors in a CourseComposite.
 */
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Gps.VideoLink2;

namespace BrivoVio.Library.Tests;

public class GpsAnalysisTests
{
    /// <summary>
    /// CourseSector is left null when sectors are not wanted.
    /// </summary>
    private static CourseComposite Course(bool withSectors) => new()
    {
        CourseLine = SquareCircuit.ControlLine(),
        CourseSector = withSectors ? SquareCircuit.Sectors() : null,
    };

    [Fact]
    public void Analyze_splits_laps_and_sectors_at_the_lines()
    {
        // control line crossed at 2.45 s, 42.45 s, 82.45 s and 122.45 s: three whole laps of 40 s
        var rows = SquareCircuit.LoadRows(130);

        var laps = GpsAnalyzeBridge.Analyze(Course(withSectors: true), rows);

        Assert.Equal(3, laps.Count);
        Assert.All(laps, lap => Assert.Equal(SquareCircuit.LapSeconds, lap.LapTime.TotalSeconds, 1));
        Assert.Equal(new[] { 1, 2, 3 }, laps.Select(x => x.LapNumber));
        Assert.All(laps, lap => Assert.Equal(SquareCircuit.SpeedKmh, lap.TopSpeed, 1));
        // The distance is 0.8, one 800 m lap in kilometres.
        Assert.All(laps, lap => Assert.Equal(0.8, lap.Distance, 1));
        // A 40 s lap spans 400 rows, which is ten rows a second.
        Assert.All(laps, lap => Assert.Equal(400, lap.EndIndex - lap.StartIndex));

        // sectors: 200 m (10 s), 200 m (10 s), 400 m (20 s)
        var sectors = laps[1].Sectors;
        Assert.Equal(new[] { 1, 2, 3 }, sectors.Select(x => x.SectorNumber));
        Assert.Equal(new[] { 10.0, 10.0, 20.0 }, sectors.Select(x => Math.Round(x.Time.TotalSeconds, 1)));
        // The end indexes count from the lap start and add up: 100, 200 and 400 rows are 10 s, 20
        // s and 40 s into the lap.
        Assert.Equal(new[] { 100, 200, 400 }, sectors.Select(x => x.RelativeEndIndex));
        Assert.Equal(SquareCircuit.LapSeconds, sectors.Sum(x => x.Time.TotalSeconds), 1);
    }

    [Fact]
    public void Analyze_times_a_lap_from_the_start_line_to_its_own_finish_line()
    {
        // start line at 100 m, finish line at 700 m: 600 m in 30 s, both lines crossed half way between two rows
        var course = new CourseComposite
        {
            CourseLine = new CourseControlLine { Name = "Sprint", StartLine = SquareCircuit.LineAcross(100), FinishLine = SquareCircuit.LineAcross(700) },
        };

        var laps = GpsAnalyzeBridge.Analyze(course, SquareCircuit.LoadRows(90));

        // 90 s of rows hold two 600 m runs from the start line to the finish line, each taking 30
        // s.
        Assert.Equal(2, laps.Count);
        Assert.All(laps, lap => Assert.Equal(30.0, lap.LapTime.TotalSeconds, 2));
        Assert.All(laps, lap => Assert.Equal(0.6, lap.Distance, 2));
    }

    [Fact]
    public void Analyze_marks_best_lap_top_speed_and_sectors()
    {
        var laps = GpsAnalyzeBridge.Analyze(Course(withSectors: true), SquareCircuit.LoadRows(130));

        // At least one lap carries each best flag, for lap time and top speed, and for each of the
        // three sectors.
        Assert.Contains(laps, x => x.IsBestRecord);
        Assert.Contains(laps, x => x.IsBestTopSpeed);
        for (var k = 0; k < 3; k++)
        {
            Assert.Contains(laps, x => x.Sectors[k].IsBestRecord);
        }
    }

    [Fact]
    public void Analyze_without_control_line_finds_no_lap()
    {
        // A composite with no control line gives an empty list, not an exception.
        var laps = GpsAnalyzeBridge.Analyze(new CourseComposite(), SquareCircuit.LoadRows(50));

        Assert.Empty(laps);
    }

    [Fact]
    public void AnalyzeFirstLap_gives_the_first_lap_sectors()
    {
        var rows = SquareCircuit.LoadRows(50);

        var (sectors, index) = GpsAnalyzeBridge.AnalyzeFirstLap(SquareCircuit.ControlLine(), SquareCircuit.Sectors(), rows);

        Assert.Equal(3, sectors.Count);
        Assert.Equal(SquareCircuit.LapSeconds, sectors.Sum(x => x.Time.TotalSeconds), 1);
        // The returned row is where the control line is first crossed: 2.45 s at ten rows a second
        // is about row 24.5, hence the range 24 to 26.
        Assert.InRange(index, 24, 26);
    }

    [Fact]
    public void GetRowsIndexFromDistance_and_SectorLineFromGpsIndex_place_a_line_on_the_track()
    {
        var rows = SquareCircuit.LoadRows(50);

        // 0.1 km (rounded to 10 m) after row 25, near the control line, is 2 m a row later
        var index = GpsAnalyzeBridge.GetRowsIndexFromDistance(0.1, 25, rows);
        // 100 m at 2 m a row is 50 rows after row 25, about row 75; the range allows for the 10 m
        // rounding.
        Assert.InRange(index, 72, 75);

        // the line is drawn across the track (north-south on the south side), centred on that row
        var line = GpsAnalyzeBridge.SectorLineFromGpsIndex(index, rows);
        var position = rows[index].Position;
        Assert.Equal(position.Longitude.Degrees, line.A.Longitude.Degrees, 9);
        Assert.Equal(position.Longitude.Degrees, line.B.Longitude.Degrees, 9);
        Assert.Equal(position.Latitude.Degrees, (line.A.Latitude.Degrees + line.B.Latitude.Degrees) / 2, 9);
        // The line spans 0.0004 degrees of latitude, half of it on each side of the row.
        Assert.Equal(0.0004, Math.Abs(line.A.Latitude.Degrees - line.B.Latitude.Degrees), 9);
    }

    [Fact]
    public void GSensor_values_are_zero_on_straights_and_lateral_in_corners()
    {
        var rows = SquareCircuit.LoadRows(50);

        var values = GPSGraphGSensorCtrlCompatible.GetLineAccelerateValues(rows, rows.Rate);

        // There is one value per row.
        Assert.Equal(rows.Count, values.Count);
        // row 50: middle of the south straight; row 75: the south-east corner (heading 90 -> 0)
        Assert.Equal((0d, 0d), values[50]);
        var corner = values.Skip(70).Take(10).MaxBy(x => Math.Abs(x.X));
        Assert.NotEqual(0d, corner.X);
        // The single-row method must agree with the list at a straight row and at a corner row.
        Assert.Equal(values[50], GPSGraphGSensorCtrlCompatible.GetLineAccelerateValue(rows, 50, rows.Rate));
        Assert.Equal(values[76], GPSGraphGSensorCtrlCompatible.GetLineAccelerateValue(rows, 76, rows.Rate));
    }
}
