/*
 * Runs the first-start and location flows as taps on phones. A second Phone made on
 * DeviceHost.DataDirectory reads what the first one saved there. A location reaches the app in
 * three ways: saved before start, sent as a GPS fix, or tapped on the map. Each way ends with the
 * city in the title and the products page.
 */
using TalveTia.Device;
using TalveTia.Utils;
using TalveTia.ViewModels;
using TalveTia.Views;
using Xamarin.Forms.Internals;
using Xunit;

namespace TalveTia.Tests
{
    // First run, locating the user and the saved location, as a person does them on the phone.
    public class LocateJobsTests
    {
        /// <summary>
        /// Skipping the tutorial leads to the location page, or to the products when a location is
        /// already known.
        /// </summary>
        private static string LocatePage(Phone phone) => phone.Send("tap SALTA IL TUTORIAL");

        [Fact]
        public void FirstRunShowsTheTutorialOnce()
        {
            var phone = Phones.Fresh();
            // Fresh data shows the tutorial first, and the arrow moves on to the next image.
            Assert.Contains("(image: tutorial01)", phone.Start());
            Assert.Contains("(image: tutorial02)", phone.Send("tap right_arrow"));
            Assert.Contains("[ABILITA POSIZIONE]", LocatePage(phone));
            // A new phone on the same data skips the tutorial but, with no location saved, starts
            // on the location page.
            var screen = new Phone(DeviceHost.DataDirectory).Start();
            Assert.DoesNotContain("SALTA IL TUTORIAL", screen);
            Assert.Contains("[ABILITA POSIZIONE]", screen);
        }

        [Fact]
        public void SkippingTheTutorialWithAKnownLocationOpensTheProducts()
        {
            var phone = Phones.Fresh();
            // A location saved before the start makes the skip go straight to the products.
            new GeolocationManager { CurrentLocation = new Location { Latitude = 46.06, Longitude = 13.23, City = "Udine" } }.SaveLocation();
            phone.Start();
            Assert.Contains("ORDINA PER:", LocatePage(phone));
        }

        [Fact]
        public void AutoLocateTurnsTheGpsFixIntoTheCity()
        {
            var phone = Phones.Fresh();
            phone.Start();
            LocatePage(phone);
            // The fix is sent before the tap, so enabling location reads it at once, and the title
            // shows the city upper-cased.
            phone.Send("gps 46.0637 13.2355");
            var screen = phone.Send("tap ABILITA POSIZIONE");
            Assert.StartsWith("[UDINE]", screen);
            Assert.Contains("FRICO CROCCANTE", screen);
            // the permission stays granted: the next start locates by itself
            var again = new Phone(DeviceHost.DataDirectory);
            // This phone never taps the button: its start alone reads the new fix, because the
            // permission was kept.
            again.Send("gps 45.6495 13.7768");
            Assert.StartsWith("[TRIESTE]", again.Start());
        }

        [Fact]
        public void GpsOffOffersTheSettings()
        {
            var phone = Phones.Fresh();
            phone.Start();
            LocatePage(phone);
            // With the GPS off the tap gives an alert that offers the settings and a close button.
            phone.Send("gps off");
            Assert.Contains("Impossibile ottenere la posizione", phone.Send("tap ABILITA POSIZIONE"));
            // Opening the settings records the location-settings intent and returns to the
            // location page.
            var screen = phone.Send("tap APRI IMPOSTAZIONI");
            Assert.Contains("intent: android.settings.LOCATION_SOURCE_SETTINGS", phone.Opened);
            Assert.Contains("[ABILITA POSIZIONE]", screen);
            phone.Send("tap ABILITA POSIZIONE");
            // Closing the alert opens nothing, so Opened holds only the earlier settings intent.
            screen = phone.Send("tap CHIUDI");
            Assert.DoesNotContain("alert:", screen);
            Assert.Contains("[ABILITA POSIZIONE]", screen);
            Assert.Single(phone.Opened);
        }

        [Fact]
        public void MapTapChoosesTheCity()
        {
            var phone = Phones.Fresh();
            phone.Start();
            LocatePage(phone);
            Assert.DoesNotContain("[ABILITA POSIZIONE]", phone.Send("tap USA LA MAPPA"));
            // A map point with no city gives an alert, and a point inside a city asks for
            // confirmation, naming it.
            Assert.Contains("Nessuna città individuata", phone.Send("map 45.0 13.5"));
            Assert.DoesNotContain("alert:", phone.Send("tap CHIUDI"));
            Assert.Contains("HAI SCELTO CIVIDALE DEL FRIULI. CONFERMI?", phone.Send("map 46.09 13.43"));
            // NO drops the choice, and the next point confirmed with SI sets the city and opens
            // the products.
            Assert.DoesNotContain("CONFERMI?", phone.Send("tap NO"));
            phone.Send("map 46.07 13.24");
            var screen = phone.Send("tap SI");
            Assert.StartsWith("[UDINE]", screen);
            Assert.Contains("ORDINA PER:", screen);
            // A page whose view model is taken away, as when it is destroyed, stops following it.
            var page = UiThread.Current.Invoke(() => new LocateUserPage());
            var first = (LocateUserPageViewModel)page.BindingContext;
            UiThread.Current.Invoke(() => page.BindingContext = null);
            // After the context is cleared, changing the old view model's point must not reach the
            // page; the test passes as long as nothing throws.
            UiThread.Current.Invoke(() => first.ClickedPoint = new Location { Latitude = 46.07, Longitude = 13.24 });
        }

        [Fact]
        public void TitleButtonOpensTheLocatePage()
        {
            var phone = Phones.Started();
            Assert.Contains("[ABILITA POSIZIONE]", phone.Send("tap UDINE"));
            // A second tap on the title while on the location page, followed by back, returns to
            // the products page.
            phone.Send("tap UDINE");
            Assert.Contains("ORDINA PER:", phone.Send("back"));
            phone.Send("menu");
            phone.Send("tap MAPPA AZIENDE");
            Assert.Contains("[ABILITA POSIZIONE]", phone.Send("tap UDINE"));
        }

        [Fact]
        public void SleepKeepsTheLocationForTheNextStart()
        {
            var phone = Phones.Fresh();
            phone.Start();
            LocatePage(phone);
            // After sleep, a new phone on the same data starts on the located city's products
            // without asking again.
            phone.Send("gps 45.9564 12.6615");
            phone.Send("tap ABILITA POSIZIONE");
            phone.Send("sleep");
            var screen = new Phone(DeviceHost.DataDirectory).Start();
            Assert.StartsWith("[PORDENONE]", screen);
            Assert.Contains("ORDINA PER:", screen);
            // The saved location keeps the city, province and region from the fix.
            var saved = new GeolocationManager().CurrentLocation;
            Assert.Equal(("Pordenone", "Pordenone", "Friuli-Venezia Giulia"), (saved.City, saved.Province, saved.Region));
        }
    }
}
