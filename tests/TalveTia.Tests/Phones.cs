using System;
using System.IO;
using TalveTia.Device;
using TalveTia.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalveTia.Tests
{
    // Phones as a person gets them: a fresh one (first run), or one where the app already knows where the user is.
    static class Phones
    {
        /// <summary>
        /// Every call gets its own unique temporary directory. The tests share static state such as
        /// Application.Current and DeviceHost.DataDirectory, so parallel runs are disabled.
        /// </summary>
        public static Phone Fresh() => new Phone(Path.Combine(Path.GetTempPath(), "talvetia-tests", Guid.NewGuid().ToString("N")));

        public static Phone Located(string city = "Udine", double latitude = 46.0637, double longitude = 13.2355)
        {
            var phone = Fresh();
            // Set so Start skips the tutorial and opens the products directly.
            Xamarin.Essentials.Preferences.Set(App.SKIP_TUTORIAL_KEY, true);
            new GeolocationManager
            {
                CurrentLocation = new Location { Latitude = latitude, Longitude = longitude, City = city, Province = "Udine", Region = "Friuli-Venezia Giulia" }
            }.SaveLocation();
            return phone;
        }

        public static Phone Started() { var phone = Located(); phone.Start(); return phone; }
    }
}
