// Stand-in for the Geodesy package (not served here): an angle in degrees, with only the members BrivoVio calls.
using System;

namespace Geodesy
{
    public struct Angle
    {
        public Angle(double degrees)
        {
            Degrees = degrees;
        }

        public double Degrees { get; set; }

        public double Radians => Degrees * Math.PI / 180.0;

        public static implicit operator Angle(double degrees) => new Angle(degrees);

        public static Angle operator +(Angle left, Angle right) => new Angle(left.Degrees + right.Degrees);

        public static Angle operator -(Angle left, Angle right) => new Angle(left.Degrees - right.Degrees);

        public static bool operator <=(Angle left, Angle right) => left.Degrees <= right.Degrees;

        public static bool operator >=(Angle left, Angle right) => left.Degrees >= right.Degrees;

        public override string ToString() => Degrees.ToString();
    }
}
