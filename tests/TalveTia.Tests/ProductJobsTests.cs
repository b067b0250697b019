/*
 * Drives the app through a simulated phone and checks the products page, product cards, product
 * and producer details, sharing, favourites and banner ads. Commands such as "tap X", "back",
 * "menu" and "pin X" go in as text, and each one returns the new screen as a single string. Opened
 * collects, in order, what the app handed to the device: "uri:", "map:" and "share:" entries. Each
 * phone comes from Phones, so it has its own temporary data directory and a saved location, and
 * Phones.Started has already called Start. Where the screen can't show a fact, tests reach view
 * models and services through the UI thread or the Prism container.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Prism;
using TalveTia.Device;
using TalveTia.Interfaces;
using TalveTia.Utils;
using TalveTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TalveTia.Tests
{
    // The products page, card actions, product and producer details, sharing, favourites and banner ads.
    public class ProductJobsTests
    {
        // The names appear on the screen in this order.
        private static void InOrder(string screen, params string[] names) =>
            Assert.Equal(names, names.OrderBy(n => screen.IndexOf(n)).ToArray());

        [Fact]
        public void ProductsPageSortsAndFiltersByCategory()
        {
            // Located does not start the app, so the first screen comes from Start itself.
            var phone = Phones.Located();
            var screen = phone.Start();
            // The saved location lies 0.1 Km from a producer in the test data. A discounted card
            // shows both prices: 18,50 base and 14,80 after its 20% discount.
            Assert.Contains("Lo trovi a 0.1 Km", screen);
            Assert.Contains("€ 18,50", screen);
            Assert.Contains("€ 14,80", screen);
            // InOrder sorts the given names by where they first appear on the screen. A name
            // missing from the screen gets IndexOf -1 and moves to the front, which breaks the
            // expected order.
            InOrder(screen, "FRICO", "MONTASIO", "MELE", "PROSCIUTTO", "RADICCHIO", "MIELE", "PROSECCO", "RABOSO");
            // Only the relative order of these five names is compared under the discount sort,
            // whatever else the screen still lists.
            InOrder(phone.Send("tap SCONTO"), "RADICCHIO", "PROSECCO", "MONTASIO", "RABOSO", "FRICO");
            InOrder(phone.Send("tap PREZZO"), "RADICCHIO", "MELE", "MIELE", "PROSECCO", "RABOSO", "FRICO", "MONTASIO", "PROSCIUTTO");
            // Each category choice needs the filter panel opened first with "tap filters".
            phone.Send("tap filters");
            screen = phone.Send("tap VINO");
            Assert.Contains("PROSECCO", screen);
            Assert.DoesNotContain("MONTASIO", screen);
            phone.Send("tap filters");
            screen = phone.Send("tap OFFERTE");
            Assert.Contains("MONTASIO", screen);
            Assert.DoesNotContain("FRICO", screen);
            // Under OFFERTE the offers header disappears, so it can't be tapped again.
            Assert.DoesNotContain("offers_header", screen);
            phone.Send("tap filters");
            screen = phone.Send("tap TUTTI I PRODOTTI");
            Assert.Contains("FRICO", screen);
            // On the full list, tapping the offers header gives the same result as choosing
            // OFFERTE from the filters.
            screen = phone.Send("tap offers_header");
            Assert.DoesNotContain("FRICO", screen);
            Assert.DoesNotContain("offers_header", screen);
            phone.Send("tap filters");
            // A fresh phone has no favourites, so the empty-result text appears, spelled as the
            // app spells it.
            Assert.Contains("Nessun risulato trovato.", phone.Send("tap PREFERITI"));
        }

        [Fact]
        public void CardActionsFavouriteCallNavigateAndBuy()
        {
            var phone = Phones.Started();
            phone.Send("tap filters");
            // No cheese card shows a cart button.
            Assert.DoesNotContain("carrello", phone.Send("tap FORMAGGI"));
            phone.Send("tap filters");
            phone.Send("tap VINO");
            // Tapping the grey heart on the first wine card turns it into the coloured one.
            Assert.Contains("preferred_rgb", phone.Send("tap preferred_bw"));
            phone.Send("tap call");
            phone.Send("tap Naviga");
            phone.Send("tap Compra");
            // The call, navigate and buy actions must produce a dialer URI, a map request with the
            // producer's coordinates and name, and the e-shop link, in exactly that order.
            Assert.Equal(new[] { "uri: tel:+39 0422 000002", "map: 45.6669, 12.243 Cantina del Piave", "uri: https://cantinadelpiave.example/shop" }, phone.Opened);
            // Buying from a producer without an e-shop ends quietly, without crashing the app.
            var vm = UiThread.Current.Invoke(() => (ProductsViewerViewModel)Application.CurrentPageOf(Application.Current).BindingContext);
            // The command runs on the UI thread. Idle is called before LastError is read, so work
            // the command started has had its chance to fail.
            UiThread.Current.Invoke(() => vm.OpenEshopCommand.Execute("1"));
            phone.Idle();
            Assert.Null(UiThread.Current.LastError);
            // A new Phone over the same data directory restarts the app from saved data. Exactly
            // one coloured heart must come back, which shows the favourite was stored once.
            var screen = new Phone(DeviceHost.DataDirectory).Start();
            Assert.Equal(1, screen.Split('\n').Count(l => l.Contains("preferred_rgb")));
        }

        // How many handlers the app's service T holds on its event.
        private static int Listeners<T>(string name)
        {
            // Resolves the running application's instance of T from its Prism container.
            var service = ((PrismApplicationBase)Application.Current).Container.Resolve<T>();
            // Reads the private instance field named like the event and counts its subscriptions.
            // A null field value (no handlers) counts as 0, and a handler added twice counts
            // twice. A name with no such field makes GetValue throw.
            return (service.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service) as Delegate)?.GetInvocationList().Length ?? 0;
        }

        [Fact]
        public void ProductDetailShowsTheProductAndItsProducer()
        {
            var phone = Phones.Started();
            // Snapshot taken before the detail page opens, so the counts after closing it can be
            // compared with it.
            var listeners = (Listeners<IDataManager>("ProductsListChanged"), Listeners<IGeolocationManager>("CurrentLocationChanged"));
            var screen = phone.Send("tap MONTASIO");
            foreach (var shown in new[] { "montasio.jpg", "-20", "MONTASIO STAGIONATO", "Lo trovi a 0.1 Km", "€ 18,50", "€ 14,80", "Montasio stagionato 12 mesi.", "Chiama", "Naviga" })
                Assert.Contains(shown, screen);
            // No '<' may reach the screen, so markup in the description text must not be shown
            // raw.
            Assert.DoesNotContain("<", screen);
            screen = phone.Send("tap PRODUTTORE");
            foreach (var shown in new[] { "LATTERIA FRIULANA", "Formaggi di latte crudo dei nostri pascoli.", "(pin: Latteria Friulana)", "[(image: share)]", "Da noi puoi trovare:", "FRICO CROCCANTE" })
                Assert.Contains(shown, screen);
            // The producer page lists only that producer's products. PROSECCO belongs to Cantina
            // del Piave.
            Assert.DoesNotContain("PROSECCO", screen);
            Assert.Contains("preferred_rgb", phone.Send("tap preferred_b"));
            phone.Send("tap facebook");
            phone.Send("tap instagram");
            // The social buttons open the producer's own pages, in the order they were tapped.
            Assert.Equal(new[] { "uri: https://www.facebook.com/latteriafriulana", "uri: https://www.instagram.com/latteriafriulana" }, phone.Opened);
            phone.Send("back");
            // The closed detail page's view model no longer listens to the app's managers.
            Assert.Equal(listeners, (Listeners<IDataManager>("ProductsListChanged"), Listeners<IGeolocationManager>("CurrentLocationChanged")));
        }

        [Fact]
        public void ShareHandsTheProducersVCardToTheShareSheet()
        {
            var phone = Phones.Started();
            phone.Send("tap PROSECCO");
            phone.Send("tap PRODUTTORE");
            phone.Send("tap share");
            var opened = Assert.Single(phone.Opened);
            Assert.StartsWith("share: Cantina del Piave (", opened);
            // The path runs from the first '(' to the trailing ')', so a producer name containing
            // '(' would break this extraction.
            var path = opened.Substring(opened.IndexOf('(') + 1).TrimEnd(')');
            // The vCard file must be written into a directory named cache.
            Assert.Equal("cache", Path.GetFileName(Path.GetDirectoryName(path)));
            var card = File.ReadAllText(path);
            Assert.Contains("FN:Cantina del Piave", card);
            // CATEGORIES lists the producer's categories, comma-separated and in lower case.
            Assert.Contains("CATEGORIES:vino,miele", card);
            Assert.Contains("CLASS:PUBLIC", card);
        }

        [Fact]
        public void ProducerDetailOpensFromTheMapsInfoWindow()
        {
            var phone = Phones.Started();
            phone.Send("menu");
            phone.Send("tap MAPPA AZIENDE");
            // Selecting the pin opens its info window, and tapping the producer's name there opens
            // the detail page.
            phone.Send("pin Orti del Sile");
            var screen = phone.Send("tap Orti del Sile");
            foreach (var shown in new[] { "ORTI DEL SILE", "Ortaggi di stagione coltivati a mano.", "(pin: Orti del Sile)", "RADICCHIO ROSSO" })
                Assert.Contains(shown, screen);
            // The info window is closed once the detail page is shown.
            Assert.DoesNotContain("info window", screen);
            Assert.Contains("preferred_rgb", phone.Send("tap preferred_b"));
            phone.Send("tap facebook");
            phone.Send("tap share");
            Assert.Equal("uri: https://www.facebook.com/ortidelsile", phone.Opened[0]);
            Assert.StartsWith("share: Orti del Sile", phone.Opened[1]);
            Assert.Contains("Radicchio rosso di Treviso.", phone.Send("tap RADICCHIO"));
            // Back from a product opened on the producer page returns to that producer.
            Assert.Contains("ORTI DEL SILE", phone.Send("back"));
        }

        [Fact]
        public void FavouritesPageListsProductsAndProducers()
        {
            var phone = Phones.Started();
            phone.Send("tap filters");
            var screen = phone.Send("tap PREFERITI");
            Assert.Contains("Nessun risulato trovato.", screen);
            Assert.Contains("[toolbar: search]", screen);
            phone.Send("tap filters");
            phone.Send("tap TUTTI I PRODOTTI");
            // Marks the first card of the full list as a favourite, which is RABOSO in this data.
            // Montasio's producer is then marked from its detail page.
            phone.Send("tap preferred_bw");
            phone.Send("tap MONTASIO");
            phone.Send("tap PRODUTTORE");
            phone.Send("tap preferred_b");
            phone.Send("back");
            phone.Send("tap filters");
            screen = phone.Send("tap PREFERITI");
            Assert.Contains("RABOSO", screen);
            // The default favourites tab lists favourite products only. MONTASIO shows up only
            // under PRODUTTORE, through its favourite producer.
            Assert.DoesNotContain("MONTASIO", screen);
            screen = phone.Send("tap PRODUTTORE");
            Assert.Contains("MONTASIO", screen);
            Assert.DoesNotContain("RABOSO", screen);
            phone.Send("tap filters");
            screen = phone.Send("tap MIELE");
            // Applying a category while on favourites returns to the sortable product list.
            Assert.Contains("ORDINA PER:", screen);
            Assert.DoesNotContain("PROSECCO", screen);
            phone.Send("tap filters");
            phone.Send("tap PREFERITI");
            Assert.Contains("Cerca su TalveTia", phone.Send("tap search"));
            phone = new Phone(DeviceHost.DataDirectory);
            phone.Start();
            phone.Send("tap filters");
            phone.Send("tap PREFERITI");
            // After a restart over the same data, the favourite producer is still listed.
            Assert.Contains("MONTASIO", phone.Send("tap PRODUTTORE"));
        }

        [Fact]
        public void BannerAdChangesBetweenPagesAndOpensItsLink()
        {
            var phone = Phones.Located();
            // Single requires exactly one ad banner line on each screen.
            var first = phone.Start().Split('\n').Single(l => l.Contains("/ads/"));
            var next = phone.Send("tap MIELE DI ACACIA").Split('\n').Single(l => l.Contains("/ads/"));
            // Opening a product detail shows a different banner from the one on the products page.
            Assert.NotEqual(first, next);
            // Once the list is loaded, banners start from its first ad.
            Assert.Equal(101, new AdManager().GetBannerAd().Result.Id);
            phone.Send("tap /ads/");
            // Tapping the banner opens exactly one link.
            Assert.StartsWith("uri: https://example.org/", Assert.Single(phone.Opened));
        }
    }
}
