// Stand-in for Xamarin.Forms.Maps' Position, Distance and MapSpan (package Xamarin.Forms.Maps).
using System;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// Position, Distance and MapSpan types for map coordinates. Position wraps longitude, so 190
    /// gives -170, where Xamarin.Forms.Maps clamps it to -180..180 and gives 180.
    /// </summary>
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            // Latitude is clamped to the poles, longitude wrapped into -180..180.
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.IEEERemainder(longitude, 360.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position other && Equals(other);
        public override int GetHashCode() => (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    public struct Distance
    {
        const double MetersPerKilometer = 1000.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
    }

    public sealed class MapSpan
    {
        // Mean earth radius, and the length of one degree of latitude on it.
        const double EarthRadiusKm = 6371.0;
        const double KmPerDegree = EarthRadiusKm * Math.PI / 180.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.0e-6), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.0e-6), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        // Half the smaller side of the span.
        public Distance Radius
        {
            get
            {
                double latKm = LatitudeDegrees * KmPerDegree;
                double lonKm = LongitudeDegrees * KmPerDegree * Math.Cos(Center.Latitude * Math.PI / 180.0);
                return Distance.FromKilometers(Math.Min(latKm, lonKm) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2 * radius.Kilometers / KmPerDegree;
            double cos = Math.Cos(center.Latitude * Math.PI / 180.0);
            double lonDegrees = cos > 1e-9 ? latDegrees / cos : 180.0;
            return new MapSpan(center, latDegrees, lonDegrees);
        }
    }
}
