// Stand-in for Xamarin.Essentials: Location (with the haversine distance), Geolocation (the device's GPS fix) and
// Geocoding (the nearest place within 10 km of a small table of towns, places.csv, embedded in this assembly).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            double Rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(Rad(locationEnd.Latitude - locationStart.Latitude) / 2), 2) +
                    Math.Cos(Rad(locationStart.Latitude)) * Math.Cos(Rad(locationEnd.Latitude)) * Math.Pow(Math.Sin(Rad(locationEnd.Longitude - locationStart.Longitude) / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The requested accuracy is ignored here; the real method passes it to the platform
        /// location provider.
        /// </summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var fix = DeviceHost.Gps ?? throw new FeatureNotEnabledException("Location services are not enabled on device.");
            return new Location(fix.Latitude, fix.Longitude);
        }
    }

    public class Placemark
    {
        public Location Location { get; set; }

        public string CountryName { get; set; }

        public string AdminArea { get; set; }

        public string SubAdminArea { get; set; }

        public string Locality { get; set; }
    }

    public static class Geocoding
    {
        private static readonly Lazy<List<Placemark>> Places = new Lazy<List<Placemark>>(() =>
        {
            using var reader = new StreamReader(typeof(Geocoding).Assembly.GetManifestResourceStream("Essentials.places.csv"));
            return reader.ReadToEnd().Split('\n').Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Trim().Split(';')).Select(f => new Placemark
            {
                Locality = f[0], SubAdminArea = f[1], AdminArea = f[2], CountryName = f[3],
                Location = new Location(double.Parse(f[4], CultureInfo.InvariantCulture), double.Parse(f[5], CultureInfo.InvariantCulture))
            }).ToList();
        });

        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var here = new Location(latitude, longitude);
            var nearest = Places.Value.OrderBy(p => Location.CalculateDistance(here, p.Location, DistanceUnits.Kilometers)).First();
            var found = Location.CalculateDistance(here, nearest.Location, DistanceUnits.Kilometers) <= 10;
            // The stub always returns one placemark: the nearest listed town within 10 km,
            // otherwise one with only the location set. The real Geocoding asks the platform
            // geocoder and may return several or none.
            return Task.FromResult<IEnumerable<Placemark>>(new[] { found ? nearest : new Placemark { Location = here } });
        }
    }
}
