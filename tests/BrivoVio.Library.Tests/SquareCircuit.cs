using System.Globalization;
using System.Text;
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps;
using Geodesy;

namespace BrivoVio.Library.Tests;

/// <summary>
/// A car lapping a square circuit (side 200 m) counter-clockwise at a constant speed, logged at 10 Hz
/// as the camera writes it: GPRMC-style comma-separated lines with decimal positions in fields 13-16.
/// The control line crosses the middle of the south side; sector lines cross the east and north sides.
/// </summary>
public static class SquareCircuit
{
    public const double Side = 200;
    public const double Latitude = 35.0;
    public const double Longitude = 139.0;
    public const double SpeedKmh = 72;
    public const int Rate = 10;
    public static readonly DateTimeOffset Start = new(2024, 5, 1, 9, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// This is metres per degree of latitude. Longitude degrees shrink by cos(latitude), as
    /// ToCoordinates applies.
    /// </summary>
    private const double MetersPerDegree = 111320;

    /// <summary>Seconds for one lap.</summary>
    public static double LapSeconds => 4 * Side / (SpeedKmh / 3.6);

    public static GlobalCoordinates ToCoordinates(double east, double north)
        => new(Latitude + north / MetersPerDegree, Longitude + east / (MetersPerDegree * Math.Cos(Latitude * Math.PI / 180)));

    /// <summary>Position (metres east, north of the south-west corner) and heading after running the given distance.</summary>
    public static (double East, double North, double Heading) At(double distance)
    {
        // The modulo wraps the distance into the current lap. The headings 90, 0, 270 and 180
        // trace the square counter-clockwise.
        var d = distance % (4 * Side);
        if (d < Side) return (d, 0, 90);
        if (d < 2 * Side) return (Side, d - Side, 0);
        if (d < 3 * Side) return (3 * Side - d, Side, 270);
        return (0, 4 * Side - d, 180);
    }

    /// <summary>
    /// Log lines for the given number of seconds. The car starts 51 m into the south side (before the control line
    /// at 100 m). Extra lines (a short dummy line, a void fix) may be mixed in by the caller.
    /// </summary>
    public static List<string> LogLines(double seconds, bool decimalPositions = true)
    {
        var lines = new List<string>();
        // 72 km/h is 20 m/s, which gives 2 m per row at 10 Hz.
        var metersPerRow = SpeedKmh / 3.6 / Rate;
        // The bound is inclusive, so 10 s gives 101 lines.
        for (var i = 0; i <= seconds * Rate; i++)
        {
            // Starting at 51 m, the car crosses the control line at 100 m after 49 m, which is
            // 2.45 s.
            var (east, north, heading) = At(51 + i * metersPerRow);
            // The speed field is in knots: 72 / 1.852 ≈ 38.877.
            lines.Add(Line(Start.AddSeconds((double)i / Rate), ToCoordinates(east, north), SpeedKmh / 1.852, heading, decimalPositions));
        }
        return lines;
    }

    public static string Line(DateTimeOffset time, GlobalCoordinates position, double knots, double heading, bool decimalPositions = true, string status = "A")
    {
        var c = CultureInfo.InvariantCulture;
        var lat = position.Latitude.Degrees;
        var lon = position.Longitude.Degrees;
        // The decimal fields (13-16) hold longitude before latitude. When they are left empty, the
        // commas remain, so field positions never shift.
        var fields = new[]
        {
            "$GPRMC",
            time.ToString("HHmmss.fff", c),
            status,
            NmeaAngle(lat, 2), lat >= 0 ? "N" : "S",
            NmeaAngle(lon, 3), lon >= 0 ? "E" : "W",
            knots.ToString("0.000", c),
            heading.ToString("0.00", c),
            time.ToString("ddMMyy", c),
            "",
            "",
            "A",
            decimalPositions ? (lon >= 0 ? "E" : "W") : "",
            decimalPositions ? Math.Abs(lon).ToString("0.00000000", c) : "",
            decimalPositions ? (lat >= 0 ? "N" : "S") : "",
            decimalPositions ? Math.Abs(lat).ToString("0.00000000", c) : "",
        };
        return string.Join(",", fields);
    }

    /// <summary>ddmm.mmmmmm form (six decimals of minutes, as the converter reads them).</summary>
    private static string NmeaAngle(double degrees, int degreeDigits)
    {
        degrees = Math.Abs(degrees);
        var whole = (int)degrees;
        // The fraction is rounded once to millionths of a minute. For example, 35.5° becomes 35,
        // then "30", then ".000000".
        var microMinutes = (long)Math.Round((degrees - whole) * 60 * 1_000_000);
        return whole.ToString(new string('0', degreeDigits), CultureInfo.InvariantCulture)
            + (microMinutes / 1_000_000).ToString("00", CultureInfo.InvariantCulture) + "."
            + (microMinutes % 1_000_000).ToString("000000", CultureInfo.InvariantCulture);
    }

    /// <summary>The rows of <see cref="LogLines"/> as the program loads them.</summary>
    public static GprmcCollection LoadRows(double seconds)
    {
        using var temp = new TempFolder();
        // The folder and the log are deleted when this returns. Only the loaded rows outlive it.
        return NmeaLoadBridge.GetParsedGpsData(WriteLog(temp.Path, LogLines(seconds)));
    }

    public static string WriteLog(string folder, IEnumerable<string> lines)
    {
        var path = Path.Combine(folder, "gps.txt");
        File.WriteAllLines(path, lines, Encoding.UTF8);
        return path;
    }

    /// <summary>A line across the track, 30 m long, at the given distance along the lap.</summary>
    public static GlobalCoordinateLine LineAcross(double distance)
    {
        var (east, north, heading) = At(distance);
        // On the east-west sides the line runs north-south, and on the other sides it runs
        // east-west, each time 15 m either side of the track.
        return heading is 90 or 270
            ? new GlobalCoordinateLine(ToCoordinates(east, north - 15), ToCoordinates(east, north + 15))
            : new GlobalCoordinateLine(ToCoordinates(east - 15, north), ToCoordinates(east + 15, north));
    }

    /// <summary>
    /// Start and finish share one line at 100 m, the middle of the south side.
    /// </summary>
    public static CourseControlLine ControlLine(string name = "Square") => new()
    {
        Name = name,
        StartLine = LineAcross(100),
        FinishLine = LineAcross(100),
    };

    /// <summary>Sector lines on the east side (300 m) and the north side (500 m): three sectors.</summary>
    public static CourseSector Sectors(string name = "Square sectors") => new()
    {
        Name = name,
        Lines = { LineAcross(300), LineAcross(500) },
    };
}

public sealed class TempFolder : IDisposable
{
    public TempFolder()
    {
        // A GUID name keeps tests running in parallel from sharing a folder.
        Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "brivovio-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path);
    }

    public string Path { get; }

    public void Dispose()
    {
        // A file still held open must not fail the test during clean-up, so the IOException is
        // ignored.
        try { Directory.Delete(Path, true); } catch (IOException) { }
    }
}
