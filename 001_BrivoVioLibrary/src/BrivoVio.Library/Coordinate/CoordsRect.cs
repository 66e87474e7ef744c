/*
 * Builds a geographic rectangle from two corners and keeps its span in degrees. It also keeps the
 * four corners projected to Mercator plane coordinates. The single-point IsCollision tests
 * containment directly in latitude and longitude. The segment test projects the segment and checks
 * it against the four projected edges. The list overload walks a GPS track as consecutive
 * segments. The constructor fills the Mercator corners that the segment test depends on.
 */
namespace BrivoVio.Library.Coordinate;

using Geodesy;
using BrivoVio.Library.Common;
using BrivoVio.Library.Extension;
using BrivoVio.Library.Gps;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

/// <summary>
/// 座標矩形構造体
/// </summary>
public class CoordsRect
{
    /// <summary>
    /// One shared projection is used for both the corners and every tested segment, so all points
    /// lie in the same plane coordinates.
    /// </summary>
    private static readonly GlobalMercatorProjection mercatorProjection = new EllipticalMercatorProjection();

    /// <summary>
    /// 左上座標
    /// </summary>
    public GlobalCoordinates Location { get; private set; }

    /// <summary>
    /// 地理座標系；右下座標
    /// </summary>
    public GlobalCoordinates BottomRight { get; private set; }

    /// <summary>
    /// 地理座標系：両者の座標系から求めた中心値
    /// </summary>
    public GlobalCoordinates Center { get; private set; }

    /// <summary>
    /// 幅(水平)
    /// </summary>
    public double Width { get; private set; }

    /// <summary>
    /// 高さ(垂直)
    /// </summary>
    public double Height { get; private set; }

    /// <summary>
    /// 左上(TopLeft)
    /// </summary>
    private PointF MercatorTopLeft { get; set; }

    /// <summary>
    /// 右上(TopRight)
    /// </summary>
    private PointF MercatorTopRight { get; set; }

    /// <summary>
    /// 左下(BottomLeft)
    /// </summary>
    private PointF MercatorBottomLeft { get; set; }

    /// <summary>
    /// 右下(BottomRight)
    /// </summary>
    private PointF MercatorBottomRight { get; set; }

    public CoordsRect(GlobalCoordinates p1, GlobalCoordinates p2)
    {
        this.Location = p1.GetLeftTop(p2);
        this.BottomRight = p1.GetRightBottom(p2);
        this.Center = p1.GetCenter(p2);
        // Height and Width are spans in degrees, not distances.
        this.Height = Math.Abs((this.Location.Latitude - this.BottomRight.Latitude).Degrees);
        this.Width = Math.Abs((this.Location.Longitude - this.BottomRight.Longitude).Degrees);

        // WithNormalize reorders the projected corners so MercatorTopLeft holds the minimum x and
        // y whichever way the projection orients its axes.
        var mercatorSize = Area2d.WithNormalize(new Point2d(mercatorProjection.GlobalCoordinatesToXy(this.Location)),
            new Point2d(mercatorProjection.GlobalCoordinatesToXy(this.BottomRight))
        );
        this.MercatorTopLeft = mercatorSize.PointA.ToPointF();
        this.MercatorBottomRight = mercatorSize.PointB.ToPointF();
        // The other two corners are rebuilt from the min and max pair, which gives a closed
        // four-edge outline.
        this.MercatorTopRight = new PointF(this.MercatorBottomRight.X, this.MercatorTopLeft.Y);
        this.MercatorBottomLeft = new PointF(this.MercatorTopLeft.X, this.MercatorBottomRight.Y);

    }

    /// <summary>
    /// 座標が矩形内に存在するか?
    /// </summary>
    /// <param name="globalCoordinates">座標</param>
    /// <returns>存在するならtrue</returns>
    public bool IsCollision(GlobalCoordinates globalCoordinates)
    {
        // Bounds are inclusive and treat Location as the lower bound and BottomRight as the upper
        // bound on both axes, so a point exactly on an edge counts as inside.
        if (this.Location.Latitude <= globalCoordinates.Latitude
            && globalCoordinates.Latitude <= this.BottomRight.Latitude)
        {
            if (this.Location.Longitude <= globalCoordinates.Longitude)
            {
                return globalCoordinates.Longitude <= this.BottomRight.Longitude;
            }
        }
        return false;
    }

    /// <summary>
    /// 2つの線が交差するか
    /// </summary>
    /// <param name="p1">線1_P1</param>
    /// <param name="p2">線1_P2</param>
    /// <param name="p3">線2_P1</param>
    /// <param name="p4">線2_P2</param>
    /// <returns>two line are Intersecting - true</returns>
    private static bool AreLinesIntersecting(PointF p1, PointF p2, PointF p3, PointF p4)
    {
        // d is the cross product of the two direction vectors; zero means the segments are
        // parallel or collinear, and such pairs return false even when they overlap.
        var d = (p4.Y - p3.Y) * (p2.X - p1.X) - (p4.X - p3.X) * (p2.Y - p1.Y);
        if (d == 0)
        {
            return false;
        }

        // ta and tb are the positions of the crossing along each segment, and both must lie in
        // [0,1]. Example: (0,0)-(2,2) against (0,2)-(2,0) gives d=-8, ta=0.5, tb=0.5, so they
        // cross at (1,1).
        var ta = ((p4.X - p3.X) * (p1.Y - p3.Y) - (p4.Y - p3.Y) * (p1.X - p3.X)) / d;
        var tb = ((p2.X - p1.X) * (p1.Y - p3.Y) - (p2.Y - p1.Y) * (p1.X - p3.X)) / d;

        return ta >= 0 && ta <= 1 && tb >= 0 && tb <= 1;
    }

    /// <summary>
    /// 線が交差しているか
    /// </summary>
    /// <param name="lineStart">始点座標</param>
    /// <param name="lineEnd">終点座標</param>
    /// <returns>線が交差しているならtrue</returns>
    public bool IsCollision(GlobalCoordinates lineStart, GlobalCoordinates lineEnd)
    {
        // A segment lying wholly inside the rectangle crosses no edge, so the start-point test is
        // what catches that case.
        if (this.IsCollision(lineStart))
        {
            return true;
        }

        // Endpoints are projected and narrowed to float so they match the float Mercator corners.
        var start = mercatorProjection.GlobalCoordinatesToXy(lineStart);
        var pA = new PointF((float)start[0], (float)start[1]);

        var end = mercatorProjection.GlobalCoordinatesToXy(lineEnd);
        var pB = new PointF((float)end[0], (float)end[1]);

        // The four edges are checked in the order top, right, bottom, left, and the first crossing
        // short-circuits the rest.
        return AreLinesIntersecting(pA, pB, this.MercatorTopLeft, this.MercatorTopRight)
            || AreLinesIntersecting(pA, pB, this.MercatorTopRight, this.MercatorBottomRight)
            || AreLinesIntersecting(pA, pB, this.MercatorBottomRight, this.MercatorBottomLeft)
            || AreLinesIntersecting(pA, pB, this.MercatorBottomLeft, this.MercatorTopLeft);
    }

    /// <summary>
    /// 座標のリストが交差しているか。辛い高計算量
    /// </summary>
    /// <param name="samples">追加計算に使うサンプリングテーブル</param>
    /// <returns>交差しているならtrue</returns>
    public bool IsCollision(IReadOnlyList<GprmcRow> samples)
    {
        // An empty list returns false; a single sample is tested as a point.
        if (samples.Count() <= 1)
        {
            return samples.Any(x => this.IsCollision(x.Position));
        }

        // Each adjacent pair of samples forms a segment, and the first one touching the rectangle
        // returns true.
        for (var i = 1; i < samples.Count(); i++)
        {
            var prev = samples[i - 1];
            var cur = samples[i];

            if (this.IsCollision(prev.Position, cur.Position))
            {
                return true;
            }
        }

        return false;
    }
}
