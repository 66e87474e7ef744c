/*
 * A point paired with an angle, both fixed after construction. NaN is one shared instance with
 * every component set to NaN.
 */
namespace BrivoVio.Wpf.Model;

using WinPoint = System.Windows.Point;

public class PointAngle(WinPoint point, double degree)
{
    public PointAngle(double x, double y, double degree) : this(new WinPoint(x, y), degree)
    {
    }

    public readonly static PointAngle NaN = new PointAngle(double.NaN, double.NaN, double.NaN);
    public WinPoint Point { get; private set; } = point;
    public double Degree { get; private set; } = degree;
}
