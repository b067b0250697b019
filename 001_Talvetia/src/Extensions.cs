/*
 * Extension helpers for a Google Maps map and for strings. Recenter finds the bounding box of the
 * given positions, or of the map's pins when none are given, and moves the map to the box's
 * centre. The radius is the great-circle distance between the box's corners, which ToRadian and
 * DiffRadian feed. The parse helpers accept a comma or a dot as the decimal mark and return zero
 * when parsing fails. StripHtml returns the decoded text of a fragment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms.GoogleMaps;

namespace TalveTia
{
    public static class Extensions
    {
        public const double EarthRadiusInKilometers = 6367.0;

        const double CenterOnPinsZoomMultiplier = 1.25;

        const double MinKilometersRadius = 10.0;

        /// <summary>
        /// Being async void, callers cannot await it, so the map moves some time after the call
        /// returns.
        /// </summary>
        public static async void Recenter(this Map map, List<Position> positions = null)
        {
            if (positions == null)
            {
                // await for Prism to bind the pins

                await Task.Delay(100);

                // Copies the pins' positions into a new list so the calculation works on a
                // snapshot.
                positions = new List<Pin>(map.Pins).ConvertAll<Position>(p => p.Position);
            }

            if (positions == null || positions.Count == 0)
            {
                return;
            }

            // Calculate region
            var lats = positions.ConvertAll<double>(p => p.Latitude);
            var lons = positions.ConvertAll<double>(p => p.Longitude);

            var minLat = lats.Min();
            var maxLat = lats.Max();

            var minLon = lons.Min();
            var maxLon = lons.Max();

            // Midpoint of the box, e.g. latitudes 45 and 47 give 46.
            var finalLat = (minLat + maxLat) / 2;
            var finalLong = (minLon + maxLon) / 2;

            // Try to fit pins into a large circle

            var distance = 2 * EarthRadiusInKilometers * Math.Asin(Math.Min(1, Math.Sqrt((Math.Pow(Math.Sin((DiffRadian(minLat, maxLat)) / 2.0), 2.0) + Math.Cos(ToRadian(minLat)) * Math.Cos(ToRadian(maxLat)) * Math.Pow(Math.Sin(DiffRadian(minLon, maxLon) / 2), 2.0)))));

            // The region change is posted to the UI thread.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // A single pin gives distance 0, which the floor raises to a 10 km radius.
                map.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Position(finalLat, finalLong),
                    Distance.FromKilometers(Math.Max(distance, MinKilometersRadius))), false);
            });
        }

        public static double ToRadian(double val)
        {
            return (Math.PI / 180) * val;
        }

        public static double DiffRadian(double val1, double val2)
        {
            return ToRadian(val2) - ToRadian(val1);
        }

        public static decimal ParseDecimal(this string s)
        {
            // "3,5" becomes "3.5" for invariant parsing, but "1,234.5" becomes "1.234.5", which
            // fails and yields 0.
            s = s.Replace(',', '.');

            decimal value;

            var result = decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

            if (result)
            {
                return value;
            }
            else
            {
                return 0.0m;
            }
        }

        public static double ParseDouble(this string s)
        {
            s = s.Replace(',', '.');

            // NumberStyles.Any also admits currency symbols and surrounding whitespace.
            var result = double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double value);

            if (result)
            {
                return value;
            }
            else
            {
                return 0.0;
            }
        }

        public static string StripHtml(this string value)
        {
            var doc = new HtmlAgilityPack.HtmlDocument();

            doc.LoadHtml(value);

            if (doc == null)
            {
                return value;
            }

            // InnerText keeps entities, so decoding turns "&amp;" into "&".
            var decodedValue = System.Net.WebUtility.HtmlDecode(doc.DocumentNode.InnerText);

            return decodedValue;
        }

        static System.Globalization.CultureInfo italianCultureInfo = new System.Globalization.CultureInfo("it-IT");
    }
}
