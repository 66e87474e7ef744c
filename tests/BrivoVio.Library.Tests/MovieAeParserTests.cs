using System.Text.RegularExpressions;
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Movie;

namespace BrivoVio.Library.Tests;

/// <summary>ToAeParser writes ae.txt into the current directory, which these tests move: they run alone.</summary>
[CollectionDefinition(nameof(MovieAeParserTests), DisableParallelization = true)]
public class MovieAeParserCollection;

[Collection(nameof(MovieAeParserTests))]
public class MovieAeParserTests
{
    [Fact]
    public void Parse_writes_the_lap_angle_speed_and_g_sensor_arrays()
    {
        using var temp = new TempFolder();
        var rows = SquareCircuit.LoadRows(50);
        // 50 s of rows holds exactly one whole lap, between the crossings at 2.45 s and 42.45 s.
        var lap = GpsAnalyzeBridge.Analyze(new CourseComposite { CourseLine = SquareCircuit.ControlLine() }, rows).Single();
        var current = Directory.GetCurrentDirectory();
        try
        {
            // The finally block restores the directory even when Parse throws, so later tests do
            // not run in the deleted temp folder.
            Directory.SetCurrentDirectory(temp.Path);
            ToAeParser.Parse(rows, lap);
        }
        finally
        {
            Directory.SetCurrentDirectory(current);
        }

        var text = File.ReadAllText(Path.Combine(temp.Path, "ae.txt"));
        string[] Array(string name) => Regex.Match(text, $@"var {name} = \[(.*)\];").Groups[1].Value.Split(',', StringSplitOptions.RemoveEmptyEntries);
        // the lap runs from its start row (2.4 s) to its finish time, kept from a start time in whole seconds (2 s + 40 s):
        // 397 rows; twice a second at 72 km/h, the needle at 72/300 of 276 degrees from -138
        var speeds = Array("textArray");
        // One speed for every fifth row: 397 rows give 80 entries, the last from a partial group.
        Assert.Equal(80, speeds.Length);
        Assert.All(speeds, x => Assert.Equal("72", x));
        // The needle angle is 72 / 300 × 276 − 138 = 66.24 − 138 = −71.76.
        Assert.Equal(Enumerable.Repeat("-71.76", speeds.Length), Array("angleArray"));
        // G-sensor points a row: centred (100, 100) on the straights, full right at each of the four corners,
        // drawn at cos(atan(100 / 200)) of the full 100 px: 189
        var points = Regex.Matches(Regex.Match(text, @"var gSensorArray = \[(.*)\];").Groups[1].Value, @"\[(\d+),(\d+)\]").Select(x => x.Value).ToList();
        Assert.Equal(397, points.Count);
        // One row at each of the four corners reaches the full lateral value.
        Assert.Equal(4, points.Count(x => x == "[189,100]"));
        Assert.Equal(points.Count - 4, points.Count(x => x == "[100,100]"));

        // Both the rows and the lap are required.
        Assert.Throws<ArgumentNullException>(() => ToAeParser.Parse(rows, null));
        Assert.Throws<ArgumentNullException>(() => ToAeParser.Parse(null, lap));
    }
}
