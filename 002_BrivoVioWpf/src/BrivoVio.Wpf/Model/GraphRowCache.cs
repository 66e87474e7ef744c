/*
 * Pairs one GPS row with graph values that start at -1, minus one second, (-100,-100) and NaN
 * until callers assign them.
 */
using BrivoVio.Library.Gps;

using WinPoint = System.Windows.Point;

namespace BrivoVio.Wpf.Model;

public class GraphRowCache
{
    public GraphRowCache(GprmcRow row)
    {
        Row = row;
    }

    public double Trip { get; set; } = -1;
    public TimeSpan Time { get; set; } = TimeSpan.FromSeconds(-1);
    public WinPoint Acceleration { get; set; } = new WinPoint(-100, -100);
    public WinPoint ProjectionCoordinate { get; set; } = new WinPoint(double.NaN, double.NaN);
    public GprmcRow Row { get; set; }
}
