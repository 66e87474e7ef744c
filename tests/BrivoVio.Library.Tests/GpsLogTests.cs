/*
 * Checks NMEA log reading. NmeaLoadBridge.GetParsedGpsData builds a row list with its rate, file
 * name and invalid-line count from a log on disk. NmeaReader returns sentences one at a time or
 * all at once. Logs come from SquareCircuit.LogLines, with lines inserted or edited to cover
 * rejected, invalid, old-format and broken-time input.
 */
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps;
using BrivoVio.Library.Gps.VideoLink2;

namespace BrivoVio.Library.Tests;

public class GpsLogTests
{
    [Fact]
    public void GetParsedGpsData_loads_valid_rows_rate_and_positions()
    {
        using var temp = new TempFolder();
        var lines = SquareCircuit.LogLines(20);
        // The malformed sentence and the V-status line are both added; neither may become a row.
        lines.Insert(5, "$GPGGA,dummy,line");
        lines.Insert(10, SquareCircuit.Line(SquareCircuit.Start, SquareCircuit.ToCoordinates(0, 0), 0, 0, status: "V"));
        var path = SquareCircuit.WriteLog(temp.Path, lines);

        var rows = NmeaLoadBridge.GetParsedGpsData(path);

        Assert.Equal(201, rows.Count);
        Assert.Equal(10, rows.Rate);
        // Only the V-status line is counted as invalid; the malformed line is not counted.
        Assert.Equal(1, rows.InvalidDataCount);
        Assert.Equal("gps.txt", rows.FileName);
        Assert.Equal(SquareCircuit.SpeedKmh, rows[0].SpeedKm, 2);
        var expected = SquareCircuit.ToCoordinates(51, 0);
        Assert.Equal(expected.Latitude.Degrees, rows[0].Position.Latitude.Degrees, 6);
        Assert.Equal(expected.Longitude.Degrees, rows[0].Position.Longitude.Degrees, 6);
        // Row 10 is one second after the start, so the inserted lines took no row index at the
        // rate of 10.
        Assert.Equal(SquareCircuit.Start.AddSeconds(1), rows[10].Date);
    }

    [Fact]
    public void GetParsedGpsData_reads_legacy_degree_minute_positions()
    {
        using var temp = new TempFolder();
        var lines = SquareCircuit.LogLines(1, decimalPositions: false);
        // five digits of minutes: 35 deg 00.60000' N, 139 deg 00.30000' E
        var fields = lines[1].Split(',');
        (fields[3], fields[5]) = ("3500.60000", "13900.30000");
        // The changed fields keep their order, so only the number format differs from the other
        // rows.
        lines[1] = string.Join(",", fields);
        var path = SquareCircuit.WriteLog(temp.Path, lines);

        var rows = NmeaLoadBridge.GetParsedGpsData(path);

        var expected = SquareCircuit.ToCoordinates(51, 0);
        Assert.Equal(expected.Latitude.Degrees, rows[0].Position.Latitude.Degrees, 5);
        Assert.Equal(expected.Longitude.Degrees, rows[0].Position.Longitude.Degrees, 5);
        // 00.60000 minutes divided by 60 is 0.01 degree, giving 35.01. Likewise 00.30000 minutes
        // is 0.005 degree, giving 139.005.
        Assert.Equal(35.01, rows[1].Position.Latitude.Degrees, 9);
        Assert.Equal(139.005, rows[1].Position.Longitude.Degrees, 9);
    }

    [Fact]
    public void GetParsedGpsData_fails_on_a_file_that_is_no_gps_log()
    {
        using var temp = new TempFolder();
        var path = SquareCircuit.WriteLog(temp.Path, new[] { "hello", "this is no log" });

        // A file with no usable sentence throws GprmcLoadFailedException instead of returning an
        // empty list.
        Assert.Throws<GprmcLoadFailedException>(() => NmeaLoadBridge.GetParsedGpsData(path));
    }

    [Fact]
    public void GetParsedGpsData_skips_lines_with_broken_time_and_keeps_the_rest()
    {
        using var temp = new TempFolder();
        var lines = SquareCircuit.LogLines(2);
        var broken = lines[3].Split(',');
        broken[1] = "xx0000.000";
        lines[3] = string.Join(",", broken);
        var path = SquareCircuit.WriteLog(temp.Path, lines);

        var rows = NmeaLoadBridge.GetParsedGpsData(path);

        Assert.Equal(20, rows.Count);
        // Row 3 now holds the 0.4 s sample: the broken line was dropped and later rows keep their
        // own times.
        Assert.Equal(SquareCircuit.Start.AddSeconds(0.4), rows[3].Date);
    }

    [Fact]
    public async Task NmeaReader_reads_rows_one_by_one_and_to_end()
    {
        using var temp = new TempFolder();
        var lines = SquareCircuit.LogLines(1);
        lines.Insert(0, "short,line");
        lines.Add(SquareCircuit.Line(SquareCircuit.Start.AddSeconds(5), SquareCircuit.ToCoordinates(0, 0), 1, 0, status: "V"));
        var path = SquareCircuit.WriteLog(temp.Path, lines);

        using (var reader = new NmeaReader(path))
        {
            // The short line before the log is skipped, so the first result is the sample at the
            // start time.
            var first = reader.ReadLine();
            Assert.Equal(GpsPositionStatus.DataIsVaild, first.PositionStatus);
            Assert.Equal(SquareCircuit.Start, first.ParsedTime);
            // Speed is read in knots: km/h divided by 1.852.
            Assert.Equal((float)(SquareCircuit.SpeedKmh / 1.852), first.Speed.Value, 3);
            // A heading of 90 degrees, due east, matches the course at the first sample.
            Assert.Equal(90f, first.DegreesTrue);
            Assert.Equal(SquareCircuit.ToCoordinates(51, 0).Latitude.Degrees, first.Position.Value.Latitude.Degrees, 6);
        }

        using (var reader = new NmeaReader(path))
        {
            var all = await reader.ReadToEndAsync();
            // The short line is not returned, but the added V-status line is, as the last item.
            Assert.Equal(12, all.Count);
            Assert.Equal(GpsPositionStatus.DataIsInvalid, all[^1].PositionStatus);
            // Once the reader has reached the end of the file, a further read gives null.
            Assert.Null(await reader.ReadLineAsync());
        }
    }
}
