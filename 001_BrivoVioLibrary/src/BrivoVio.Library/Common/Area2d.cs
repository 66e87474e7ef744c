/*
 * Plain 2D point and rectangle types. WithNormalize turns any two opposite corners into a
 * rectangle whose PointA holds the minimum X and Y and whose PointB holds the maximum X and Y.
 */
namespace BrivoVio.Library.Common;
using System;
using System.Drawing;

internal class Point2d
{
    public Point2d()
    {
    }

    public Point2d(double x, double y)
    {
        this.X = x;
        this.Y = y;
    }

    /// <summary>
    /// Reads only the first two elements, so an array with fewer than two elements throws
    /// IndexOutOfRangeException.
    /// </summary>
    public Point2d(double[] xy)
    {
        this.X = xy[0];
        this.Y = xy[1];
    }

    public double X { get; set; }
    public double Y { get; set; }

    public PointF ToPointF() => new PointF((float)this.X, (float)this.Y);
}

internal class Area2d
{
    public Area2d()
    {
        this.PointA = new Point2d();
        this.PointB = new Point2d();
    }

    public Area2d(Point2d pointA, Point2d pointB)
    {
        this.PointA = pointA;
        this.PointB = pointB;
    }

    /// <summary>
    /// Example: p1 (5,1) and p2 (2,4) give x=2, y=1, w=3, h=3, so the result is A(2,1), B(5,4).
    /// </summary>
    public static Area2d WithNormalize(Point2d p1, Point2d p2)
    {
        var x = Math.Min(p1.X, p2.X);
        var y = Math.Min(p1.Y, p2.Y);
        var w = Math.Abs(p2.X - p1.X);
        var h = Math.Abs(p2.Y - p1.Y);
        return new Area2d(new Point2d(x, y), new Point2d(x + w, y + h));
    }

    public Point2d PointA { get; set; }

    public Point2d PointB { get; set; }
}
