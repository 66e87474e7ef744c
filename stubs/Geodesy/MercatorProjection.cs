// Stand-in for the Geodesy package (not served here): Mercator projections in metres on the WGS84 ellipsoid.
using System;

namespace Geodesy
{
    public abstract class GlobalMercatorProjection
    {
        protected const double SemiMajorAxis = 6378137.0;

        protected const double Flattening = 1.0 / 298.257223563;

        protected static readonly double Eccentricity = Math.Sqrt(Flattening * (2 - Flattening));

        public double LongitudeToX(Angle longitude) => SemiMajorAxis * longitude.Radians;

        public abstract double LatitudeToY(Angle latitude);

        public abstract Angle YToLatitude(double y);

        public Angle XToLongitude(double x) => new Angle(x / SemiMajorAxis * 180.0 / Math.PI);

        public double[] GlobalCoordinatesToXy(GlobalCoordinates coordinates)
            => new[] { LongitudeToX(coordinates.Longitude), LatitudeToY(coordinates.Latitude) };

        public GlobalCoordinates XyToGlobalCoordinates(double x, double y) => new GlobalCoordinates(YToLatitude(y), XToLongitude(x));

        /// <summary>Ratio of projected length to true length at the given point.</summary>
        public abstract double ScaleFactor(GlobalCoordinates coordinates);
    }

    public class EllipticalMercatorProjection : GlobalMercatorProjection
    {
        public override double LatitudeToY(Angle latitude)
        {
            var phi = latitude.Radians;
            var esin = Eccentricity * Math.Sin(phi);
            return SemiMajorAxis * Math.Log(Math.Tan(Math.PI / 4 + phi / 2) * Math.Pow((1 - esin) / (1 + esin), Eccentricity / 2));
        }

        public override Angle YToLatitude(double y)
        {
            var t = Math.Exp(-y / SemiMajorAxis);
            var phi = Math.PI / 2 - 2 * Math.Atan(t);
            for (var i = 0; i < 15; i++)
            {
                var esin = Eccentricity * Math.Sin(phi);
                var next = Math.PI / 2 - 2 * Math.Atan(t * Math.Pow((1 - esin) / (1 + esin), Eccentricity / 2));
                var done = Math.Abs(next - phi) < 1e-12;
                phi = next;
                if (done)
                {
                    break;
                }
            }

            return new Angle(phi * 180.0 / Math.PI);
        }

        public override double ScaleFactor(GlobalCoordinates coordinates)
        {
            var phi = coordinates.Latitude.Radians;
            var esin = Eccentricity * Math.Sin(phi);
            return Math.Sqrt(1 - esin * esin) / Math.Cos(phi);
        }
    }
}
