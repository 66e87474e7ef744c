/*
 * Maps a 2D value onto a circle by keeping its direction and using the larger absolute coordinate
 * as radius, then scales and shifts it into a square drawing area of the given diameter.
 */
using System;

namespace BrivoVio.Library.Extension
{
    public static class MathExtension
    {
        public static (double x, double y) GetArkPointFrom2d(double x, double y, bool reverseY)
        {
            if (x == 0 && y == 0) return (0, 0);
            double r = Math.Atan2(y, x);
            // Using the larger absolute coordinate as radius sends square corners to the circle;
            // e.g. (1, 1) has angle 45° and radius 1, giving about (0.707, 0.707).
            double radius = Math.Max(Math.Abs(x), Math.Abs(y));
            double retX = radius * Math.Cos(r);
            double retY = radius * Math.Sin(r);
            return (retX, reverseY ? -retY : retY);
        }

        public static (double X, double Y) GetCirclePlot(double valueX, double valueY, double diameter, double maxValue)
        {
            var arcPoint = GetArkPointFrom2d(valueX, valueY, false);
            // maxValue is scaled to the circle's edge and the center moved to (diameter/2,
            // diameter/2); e.g. diameter 200, maxValue 10 and input (10, 0) give ratio 10 and
            // (200, 100). A maxValue of 0 makes the ratio infinite.
            var ratio = diameter / 2 / maxValue;
            arcPoint.x *= ratio;
            arcPoint.y *= ratio;
            arcPoint.x += diameter / 2;
            arcPoint.y += diameter / 2;
            return arcPoint;
        }
    }
}
