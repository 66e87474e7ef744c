// Stand-in for the Geodesy package (not served here): a latitude/longitude pair, stored by Newtonsoft as
// {"Latitude":{"Degrees":..},"Longitude":{"Degrees":..}}.
using System;

namespace Geodesy
{
    public struct GlobalCoordinates : IEquatable<GlobalCoordinates>
    {
        public GlobalCoordinates(Angle latitude, Angle longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Angle Latitude { get; set; }

        public Angle Longitude { get; set; }

        public bool Equals(GlobalCoordinates other) => Latitude.Degrees == other.Latitude.Degrees && Longitude.Degrees == other.Longitude.Degrees;

        public override bool Equals(object obj) => obj is GlobalCoordinates other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Latitude.Degrees, Longitude.Degrees);

        public static bool operator ==(GlobalCoordinates left, GlobalCoordinates right) => left.Equals(right);

        public static bool operator !=(GlobalCoordinates left, GlobalCoordinates right) => !left.Equals(right);

        public override string ToString() => $"{Latitude.Degrees}, {Longitude.Degrees}";
    }
}
