/*
 * Draws a GPS track or a course's coordinate lines as a transparent PNG file and returns the
 * projected bounding box that the image was fitted to. Each latitude/longitude is projected by the
 * Mercator calculator into a Point2d whose Y is negated. CalcRectangle takes the bounding box of
 * those points. A scale is then chosen so the box fits the requested size minus a margin of stroke
 * pixels on each side, and ConvertFromBasePoint shifts every point to the box's minimum corner and
 * scales it. The line is painted twice, a wide black pass under a narrower white one, so it
 * appears as a white line with a dark outline.
 */
using BrivoVio.Library.Common;
using BrivoVio.Library.Gps;

using Geodesy;

using SkiaSharp;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace BrivoVio.Library.Course
{
    public class CourseBitmapRendererSkia
    {
        /// <summary>
        /// Projection shared by every render call; it turns longitude into X and latitude into Y
        /// and, being readonly, is fixed at construction.
        /// </summary>
        private readonly GlobalMercatorProjection _calculator;

        public CourseBitmapRendererSkia()
        {
            // Without an argument the ellipsoidal Mercator projection is used.
            _calculator = new EllipticalMercatorProjection();
        }

        public CourseBitmapRendererSkia(GlobalMercatorProjection calculator)
        {
            _calculator = calculator;
        }

        /// <summary>
        /// The public entry points drop the returned bounds and only write the file.
        /// </summary>
        public void GenerateMapImage(GprmcCollection rows, int width, int height, int stroke, string path)
        {
            GenerateMapImageFromRecord(rows, width, height, stroke, path);
        }

        public void GenerateMapImage(CoursePackage course, int width, int height, int stroke, string path)
        {
            GenerateMapImageFromCourse(course, width, height, stroke, path);
        }

        /// <summary>
        /// GPRMC行データから地図画像を作成します。
        /// </summary>
        /// <param name="rows">行データ</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="stroke">線の幅</param>
        /// <param name="path">出力先</param>
        /// <returns></returns>
        internal Area2d GenerateMapImageFromRecord(GprmcCollection rows, int width, int height, int stroke, string path)
        {
            double scale;

            if (rows == null)
                throw new ArgumentNullException(nameof(rows));
            // A negative width or height means that side is derived from the track's aspect ratio;
            // the call is rejected only when both are negative.
            if (width < 0 && height < 0)
                throw new ArgumentOutOfRangeException(nameof(width));

            // Project every row's position; Y is negated so northern points get smaller values and
            // land nearer the top of the image.
            var points = rows.Select(x => ConvertGlobalCoordinateToPoint(x.Position)).ToList();
            // PointA is the minimum corner and PointB the maximum corner, in projected units, not
            // pixels.
            var rect = CalcRectangle(points);
            var minPoint = rect.PointA;
            var maxPoint = rect.PointB;

            // Example with width 400, height -1, stroke 10 and a projected box 2000 wide and 1000
            // tall: scale = (400 - 20) / 2000 = 0.19 and height = round(1000 / 2000 * 400) = 200.
            // The box's left edge then lands at x = 10 and its right edge at 2000 * 0.19 + 10 =
            // 390.
            if (height < 0)
            {
                scale = (width - stroke * 2) / (maxPoint.X - minPoint.X);
                height = (int)Math.Round((maxPoint.Y - minPoint.Y) / (maxPoint.X - minPoint.X) * width);
            }
            else if (width < 0)
            {
                scale = (height - stroke * 2) / (maxPoint.Y - minPoint.Y);
                width = (int)Math.Round((maxPoint.X - minPoint.X) / (maxPoint.Y - minPoint.Y) * height);
            }
            else
            {
                // When both sizes are given, the smaller per-axis scale is used so the whole box
                // fits inside the margins with its aspect ratio kept; the other axis is left with
                // extra empty space.
                scale = Math.Min((width - (stroke * 2)) / (maxPoint.X - minPoint.X), (height - (stroke * 2)) / (maxPoint.Y - minPoint.Y));
            }

            // Each point is offset from the box minimum, multiplied by scale and shifted by stroke
            // as a margin, giving pixel coordinates.
            var skPoints = points.Select(x => ConvertFromBasePoint(x, minPoint, scale, stroke)).ToArray();

            using var bitmap = new SKBitmap(width, height, false);
            using var canvas = new SKCanvas(bitmap);
            // Pixels start transparent, so only the drawn line is opaque in the PNG.
            canvas.Clear(SKColors.Transparent);

            #region コースライン

            // Line width follows the shorter image side. For example, 200 px gives max(2.5, 2) =
            // 2.5 for the outline and max(2, 1) = 2 for the white core drawn next.
            var u1 = Math.Min(width, height);
            var strokeWidth = Math.Max(u1 * 0.0125f, 2f);

            //// コースなので太く表示する
            //// 外枠
            using (var pen = new SKPaint { Color = SKColors.Black, StrokeWidth = strokeWidth, IsAntialias = true, Style = SKPaintStyle.Stroke })
            {
                // Polygon mode joins consecutive points with segments, so the track is one
                // connected path in recorded order. The black pass has to come first so the white
                // pass covers its centre.
                canvas.DrawPoints(SKPointMode.Polygon, skPoints, pen);
            }
            // 内枠
            strokeWidth = Math.Max(u1 * 0.01f, 1f);
            using (var pen = new SKPaint { Color = SKColors.White, StrokeWidth = strokeWidth, IsAntialias = true, Style = SKPaintStyle.Stroke })
            {
                canvas.DrawPoints(SKPointMode.Polygon, skPoints, pen);
            }
            #endregion

            // The bitmap is snapshotted, encoded as PNG and written to path; File.Create replaces
            // any existing file there.
            using var image = SKImage.FromBitmap(bitmap);
            using var encoded = image.Encode(SKEncodedImageFormat.Png, 100);
            using var st = File.Create(path);
            encoded.SaveTo(st);

            // The returned bounds are the unscaled projected box, not pixel bounds.
            return new Area2d(minPoint, maxPoint);
        }

        /// <summary>
        /// コースデータから地図画像を作成します。
        /// </summary>
        /// <param name="course">コースデータ</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="stroke">線の幅</param>
        /// <param name="path">出力パス</param>
        /// <returns></returns>
        internal Area2d GenerateMapImageFromCourse(CoursePackage course, int width, int height, int stroke, string path)
        {
            double scale;

            if (course == null)
                throw new ArgumentNullException(nameof(course));

            var minCoodinate = course.CoordsRect.Location;
            var maxCoodinate = course.CoordsRect.BottomRight;

            // One point array per coordinate list of the course; each list is drawn as its own
            // separate line.
            var points = new List<SKPoint[]>();
            var nestPoints = new List<List<Point2d>>();
            foreach (var coordinates in course.Coordinates)
            {
                nestPoints.Add(coordinates.Select(x => ConvertGlobalCoordinateToPoint(x)).ToList());
            }
            // The bounds cover all lists together, so every line shares one scale and origin.
            var rect = CalcRectangle(nestPoints);
            var minPoint = rect.PointA;
            var maxPoint = rect.PointB;

            // Same sizing rules as the track version: a negative side is derived from the box's
            // aspect ratio.
            if (height < 0)
            {
                scale = (width - stroke * 2) / (maxPoint.X - minPoint.X);
                height = (int)Math.Round((maxPoint.Y - minPoint.Y) / (maxPoint.X - minPoint.X) * width);
            }
            else if (width < 0)
            {
                scale = (height - stroke * 2) / (maxPoint.Y - minPoint.Y);
                width = (int)Math.Round((maxPoint.X - minPoint.X) / (maxPoint.Y - minPoint.Y) * height);
            }
            else
            {
                scale = Math.Min((width - (stroke * 2)) / (maxPoint.X - minPoint.X), (height - (stroke * 2)) / (maxPoint.Y - minPoint.Y));
            }

            foreach (var points2 in nestPoints)
            {
                points.Add(points2.Select(x => ConvertFromBasePoint(x, minPoint, scale, stroke)).ToArray());
            }

            // Largest drawn X and Y over all lines, used only to choose the stroke width.
            var maxX = points.Max(points => points.Max(point => point.X));
            var maxY = points.Max(points => points.Max(point => point.Y));

            using var bitmap = new SKBitmap(width, height, false);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);

            #region コースライン

            // If the drawing reaches 300 px in either direction the outline is 3 px, otherwise 2
            // px; the white core is 1 px narrower.
            var strokeWidth = Math.Max(maxX, maxY) >= 300f ? 3f : 2f;

            //// 外枠
            using (var pen = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Black, StrokeWidth = strokeWidth, IsAntialias = true })
            {
                // Every outline is drawn before any white core, so where lines cross, the white of
                // both stays on top.
                foreach (var points2 in points)
                {
                    canvas.DrawPoints(SKPointMode.Polygon, points2, pen);
                }
            }

            // 内枠
            using (var pen = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.White, StrokeWidth = (strokeWidth - 1), IsAntialias = true })
            {
                foreach (var points2 in points)
                {
                    canvas.DrawPoints(SKPointMode.Polygon, points2, pen);
                }
            }

            #endregion

            // Flush pushes pending canvas drawing into the bitmap before it is snapshotted.
            canvas.Flush();
            using var image = SKImage.FromBitmap(bitmap);
            using var encoded = image.Encode(SKEncodedImageFormat.Png, 100);
            using var st = File.Create(path);
            encoded.SaveTo(st);
            return new Area2d(minPoint, maxPoint);
        }

        /// <summary>
        /// 経緯度から始点と終点を算出します。
        /// </summary>
        /// <param name="nestPoints"></param>
        /// <returns></returns>
        internal Area2d CalcRectangle(List<List<Point2d>> nestPoints)
        {
            // Starts from inverted sentinel corners; an empty outer list returns them unchanged,
            // with min above max.
            var minPoint = new Point2d(double.MaxValue, double.MaxValue);
            var maxPoint = new Point2d(double.MinValue, double.MinValue);

            foreach (var points in nestPoints)
            {
                // Each inner list's box is merged into the running box; an empty inner list yields
                // sentinels that lose to any real point.
                var rect = CalcRectangle(points);
                minPoint.X = Math.Min(rect.PointA.X, minPoint.X);
                minPoint.Y = Math.Min(rect.PointA.Y, minPoint.Y);
                maxPoint.X = Math.Max(rect.PointB.X, maxPoint.X);
                maxPoint.Y = Math.Max(rect.PointB.Y, maxPoint.Y);
            }

            return new Area2d(minPoint, maxPoint);
        }

        /// <summary>
        /// 経緯度から始点と終点を算出します。
        /// </summary>
        /// <param name="points">経緯度データ</param>
        /// <returns></returns>
        internal Area2d CalcRectangle(List<Point2d> points)
        {
            // X and Y are scanned independently, so the corners need not be actual points of the
            // track. Empty input returns (MaxValue, MaxValue) and (MinValue, MinValue).
            var minPoint = new Point2d(double.MaxValue, double.MaxValue);
            var maxPoint = new Point2d(double.MinValue, double.MinValue);

            foreach (var c in points)
            {
                minPoint.X = Math.Min(c.X, minPoint.X);
                minPoint.Y = Math.Min(c.Y, minPoint.Y);
                maxPoint.X = Math.Max(c.X, maxPoint.X);
                maxPoint.Y = Math.Max(c.Y, maxPoint.Y);
            }
            return new Area2d(minPoint, maxPoint);
        }

        internal Point2d ConvertGlobalCoordinateToPoint(GlobalCoordinates globalCoordinates)
        {
            // Negating the projected Y flips the axis into screen order, where Y grows downward.
            return new Point2d(_calculator.LongitudeToX(globalCoordinates.Longitude), -_calculator.LatitudeToY(globalCoordinates.Latitude));
        }

        /// <summary>
        /// 開始位置から描画位置を求めます。
        /// </summary>
        /// <param name="xy"></param>
        /// <param name="basePoint"></param>
        /// <param name="scale"></param>
        /// <param name="margin"></param>
        /// <returns></returns>
        internal static SKPoint ConvertFromBasePoint(double[] xy, Point2d basePoint, double scale, double margin)
        {
            // xy[0] is X and xy[1] is Y, so the array needs at least two elements. Math.Abs makes
            // the offset positive whichever side of basePoint the value lies on.
            var x = (float)(Math.Abs(basePoint.X - xy[0]) * scale + margin);
            var y = (float)(Math.Abs(basePoint.Y - xy[1]) * scale + margin);
            return new SKPoint(x, y);
        }

        /// <summary>
        /// 開始位置から描画位置を求めます。
        /// </summary>
        /// <param name="xy"></param>
        /// <param name="basePoint"></param>
        /// <param name="scale"></param>
        /// <param name="margin"></param>
        /// <returns></returns>
        internal static SKPoint ConvertFromBasePoint(Point2d xy, Point2d basePoint, double scale, double margin)
        {
            // With basePoint as the box minimum, the absolute difference equals the point minus
            // the base, so the scaled result starts at margin.
            var x = (float)(Math.Abs(basePoint.X - xy.X) * scale + margin);
            var y = (float)(Math.Abs(basePoint.Y - xy.Y) * scale + margin);
            return new SKPoint(x, y);
        }

        /// <summary>
        /// 矩形基準から描画する場所を求めます。
        /// </summary>
        /// <param name="xy"></param>
        /// <param name="area"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="margin"></param>
        /// <returns></returns>
        internal static PointF ConvertFromBasePoint(Point2d xy, Area2d area, int width, int height, double margin)
        {
            // Maps by relative position inside area rather than by a given scale: per1 and per2
            // are the point's fractions along each axis, 0 to 1 for points inside area.
            var dx = area.PointB.X - area.PointA.X;
            var dy = area.PointB.Y - area.PointA.Y;
            var d1 = xy.X - area.PointA.X;
            var d2 = xy.Y - area.PointA.Y;
            var per1 = d1 / dx;
            var per2 = d2 / dy;

            int width2;
            int height2;
            var p3 = dx / dy;
            var p4 = (double)width / (double)height;
            // Fits the area's aspect ratio into width by height. If the area is relatively
            // narrower than the image, height is kept and width shrinks; otherwise width is kept.
            // Example: an area of 2 by 1 in a 100 by 100 image gives p3 = 2 and p4 = 1, so width2
            // = 100 and height2 = 50.
            if (p3 < p4)
            {
                width2 = (int)Math.Round(height * dx / dy);
                height2 = height;
            }
            else
            {
                width2 = width;
                height2 = (int)Math.Round(width * dy / dx);
            }

            var r1_2 = width2;
            var r2_2 = height2;

            // Continuing with margin 5 and a point at fractions (0.5, 0.5): x = 90 * 0.5 + 5 = 50
            // and y = 40 * 0.5 + 5 = 25. No Y flip is applied here.
            var x = (r1_2 - margin * 2) * per1;
            var y = (r2_2 - margin * 2) * per2;
            return new PointF((float)(x + margin), (float)(y + margin));
        }
    }
}
