/*
 * Extension methods that write shapes into a StreamGeometryContext. DrawLikeEllipse appends an
 * ellipse made of four cubic Bézier quarter-arcs. DrawGeometry and DrawFigure replay an existing
 * Geometry's figures and segments into the context, so several shapes can be merged into one
 * stream geometry.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace BrivoVio.Wpf.Helper
{
    public static class GeometryExtensions
    {
        /// <summary>
        /// The method issues no BeginFigure, so the caller must already have started a figure. It
        /// first moves to the top of the ellipse with an unstroked line, then draws clockwise (y
        /// down) from top to right, bottom and left, and back to the top.
        /// </summary>
        public static void DrawLikeEllipse(this StreamGeometryContext ctx, Point point, double radiusX, double radiusY)
        {
            // The ratio is about 0.5523, the control-point distance for a cubic Bézier that
            // approximates a quarter circle of radius 1.
            var ratio = (Math.Sqrt(2) - 1) * 4 / 3;
            var x1 = point.X;
            var y1 = point.Y;

            // For center (10,10) and radius 4, the offset radius*ratio is about 2.21, giving x0=6,
            // xl≈7.79, xr≈12.21 and x2=14. The y values follow the same pattern.
            var x0 = x1 - radiusX;
            var xl = x1 - radiusX * ratio;
            var xc = x1;
            var xr = x1 + radiusX * ratio;
            var x2 = x1 + radiusX;

            var y0 = y1 - radiusY;
            var yl = y1 - radiusY * ratio;
            var yc = y1;
            var yr = y1 + radiusY * ratio;
            var y2 = y1 + radiusY;

            ctx.LineTo(new Point(xc, y0), false, false);
            // Each curve ends on an axis point and uses two control points on the tangent lines
            // there. For example, the first curve runs from (10,6) via (12.21,6) and (14,7.79) to
            // (14,10).
            ctx.BezierTo(new Point(xr, y0), new Point(x2, yl), new Point(x2, yc), true, true);
            ctx.BezierTo(new Point(x2, yr), new Point(xr, y2), new Point(xc, y2), true, true);
            ctx.BezierTo(new Point(xl, y2), new Point(x0, yr), new Point(x0, yc), true, true);
            ctx.BezierTo(new Point(x0, yl), new Point(xl, y0), new Point(xc, y0), true, true);
        }

        public static void DrawGeometry(this StreamGeometryContext ctx, Geometry geo)
        {
            // A PathGeometry is used as it is. Any other Geometry is first converted into one so
            // its figures can be walked.
            var pg = geo as PathGeometry ?? PathGeometry.CreateFromGeometry(geo);
            foreach (var figure in pg.Figures)
            {
                ctx.DrawFigure(figure);
            }
        }

        /// <summary>
        /// Each figure starts a new figure with its start point and its fill and closed flags. Each
        /// segment is then re-emitted with its own stroke and smooth-join flags.
        /// </summary>
        public static void DrawFigure(this StreamGeometryContext ctx, PathFigure figure)
        {
            ctx.BeginFigure(figure.StartPoint, figure.IsFilled, figure.IsClosed);
            foreach (var s in figure.Segments)
            {
                if (s is LineSegment line)
                {
                    ctx.LineTo(line.Point, line.IsStroked, line.IsSmoothJoin);
                }
                else if (s is BezierSegment bezier)
                {
                    ctx.BezierTo(bezier.Point1, bezier.Point2, bezier.Point3, bezier.IsStroked, bezier.IsSmoothJoin);
                }
                else if (s is QuadraticBezierSegment qb)
                {
                    ctx.QuadraticBezierTo(qb.Point1, qb.Point2, qb.IsStroked, qb.IsSmoothJoin);
                }
                else if (s is PolyLineSegment pl)
                {
                    ctx.PolyLineTo(pl.Points, pl.IsStroked, pl.IsSmoothJoin);
                }
                else if (s is PolyBezierSegment pb)
                {
                    ctx.PolyBezierTo(pb.Points, pb.IsStroked, pb.IsSmoothJoin);
                }
                else if (s is PolyQuadraticBezierSegment pqb)
                {
                    ctx.PolyQuadraticBezierTo(pqb.Points, pqb.IsStroked, pqb.IsSmoothJoin);
                }
                else if (s is ArcSegment arc)
                {
                    // A segment type not matched above is skipped silently.
                    ctx.ArcTo(arc.Point, arc.Size, arc.RotationAngle, arc.IsLargeArc, arc.SweepDirection, arc.IsStroked, arc.IsSmoothJoin);
                }
            }
        }
    }
}
