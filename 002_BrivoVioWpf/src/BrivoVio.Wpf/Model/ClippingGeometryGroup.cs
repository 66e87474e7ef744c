/*
 * Holds a geometry together with the rectangle it occupies, built from a base point and a size.
 * BasePoint, Width and Height read straight from Rect, so replacing Rect changes all three.
 */
using System.Windows.Media;

using WinPoint = System.Windows.Point;
using WinRect = System.Windows.Rect;

namespace BrivoVio.Wpf.Model;

public class ClippingGeometryGroup
{
    public ClippingGeometryGroup(Geometry geometryGroup, WinPoint basePoint, double width, double height)
    {
        GeometryGroup = geometryGroup;
        Rect = new WinRect(basePoint.X, basePoint.Y, width, height);
    }

    public Geometry GeometryGroup { get; set; }
    public WinRect Rect { get; set; }
    public WinPoint BasePoint => Rect.Location;
    public double Width => Rect.Width;
    public double Height => Rect.Height;
}
