/*
 * Extension methods that derive corner and midpoint coordinates from pairs or sets of
 * GlobalCoordinates by comparing latitude and longitude degrees separately. The two-point corner
 * methods feed GetCenter, which finds the midpoint from their per-axis minimum and maximum. Each
 * result is built from separate axis values, so a corner often matches neither input point.
 */
using Geodesy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoVio.Library.Extension
{
    public static class GlobalCoordinatesExtension
    {
        /// <summary>
        /// 指定された座標から、左上の座標を求める。
        /// </summary>
        public static GlobalCoordinates GetLeftTop(this GlobalCoordinates point1, GlobalCoordinates point2)
        {
            // Each axis is compared on its own, e.g. (35, 140) and (36, 139) give (35, 139).
            var lat = Math.Min(point1.Latitude.Degrees, point2.Latitude.Degrees);
            var lon = Math.Min(point1.Longitude.Degrees, point2.Longitude.Degrees);

            return new GlobalCoordinates(lat, lon);
        }

        /// <summary>
        /// 指定された座標から、右下の座標を求める。
        /// </summary>
        public static GlobalCoordinates GetRightBottom(this GlobalCoordinates point1, GlobalCoordinates point2)
        {
            var lat = Math.Max(point1.Latitude.Degrees, point2.Latitude.Degrees);
            var lon = Math.Max(point1.Longitude.Degrees, point2.Longitude.Degrees);

            return new GlobalCoordinates(lat, lon);
        }

        /// <summary>
        /// 指定された座標から、中点を求める。
        /// </summary>
        public static GlobalCoordinates GetCenter(this GlobalCoordinates point1, GlobalCoordinates point2)
        {
            var left = GetLeftTop(point1, point2);
            var right = GetRightBottom(point1, point2);
            // Half the per-axis span is added to the smaller value to reach the midpoint; e.g.
            // latitudes 10 and 20 give 10 + (20 - 10) / 2 = 15, and longitude is averaged the same
            // way.
            var lat = (right.Latitude.Degrees - left.Latitude.Degrees) / 2;
            var lon = (right.Longitude.Degrees - left.Longitude.Degrees) / 2;
            return new GlobalCoordinates(left.Latitude + lat, left.Longitude + lon);
        }

        /// <summary>
        /// 指定された座標から、左上の座標を求める。
        /// </summary>
        public static GlobalCoordinates GetLeftTop(this IEnumerable<GlobalCoordinates> points)
        {
            // The sequence is enumerated once per axis; an empty sequence makes Max throw
            // InvalidOperationException.
            var lat = points.Max(x => x.Latitude.Degrees);
            var lon = points.Max(x => x.Longitude.Degrees);
            return new GlobalCoordinates(lat, lon);
        }

        /// <summary>
        /// 指定された座標から、右下の座標を求める。
        /// </summary>
        public static GlobalCoordinates GetRightBottom(this IEnumerable<GlobalCoordinates> points)
        {
            // Same two-pass enumeration as above, and an empty sequence makes Min throw
            // InvalidOperationException.
            var lat = points.Min(x => x.Latitude.Degrees);
            var lon = points.Min(x => x.Longitude.Degrees);
            return new GlobalCoordinates(lat, lon);
        }
    }
}
