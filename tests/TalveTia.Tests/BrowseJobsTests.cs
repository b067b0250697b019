/*
 * Drives the browsing parts of the app on a started phone through text commands, reading back the
 * screen text each command returns and the Opened list of things the phone was asked to hand off.
 * Open goes through the side menu to one entry, so most tests begin on that page. Each check looks
 * both for what must appear and for what must be gone, so filters and searches are seen to narrow
 * the shown items rather than only add to them.
 */
using System.Threading;
using Xunit;

namespace TalveTia.Tests
{
    public class BrowseJobsTests
    {
        /// <summary>
        /// Opens the side menu and taps the named entry. It returns the screen after the tap, and
        /// hands the phone back through the out parameter so the test can keep sending commands.
        /// </summary>
        private static string Open(out Device.Phone phone, string entry)
        {
            phone = Phones.Started();
            phone.Send("menu");
            return phone.Send("tap " + entry);
        }

        [Fact]
        public void ProducersMap()
        {
            // The unfiltered map holds pins from more than one kind of producer; choosing a
            // category in the filters then drops the pins that don't match it.
            var screen = Open(out var phone, "MAPPA AZIENDE");
            Assert.Contains("(pin: Latteria Friulana)", screen);
            Assert.Contains("(pin: Fattoria del Collio)", screen);
            phone.Send("tap filters");
            screen = phone.Send("tap VINO");
            Assert.Contains("(pin: Cantina del Piave)", screen);
            Assert.DoesNotContain("(pin: Latteria Friulana)", screen);
            // Filters are set back to all products before searching, so the search result below
            // depends only on the typed text.
            phone.Send("tap filters");
            phone.Send("tap TUTTI I PRODOTTI");
            phone.Send("tap search");
            // A typed search narrows the pins, and clearing it brings back the full set.
            screen = phone.Send("type latte");
            Assert.Contains("(pin: Latteria Friulana)", screen);
            Assert.DoesNotContain("(pin: Cantina del Piave)", screen);
            screen = phone.Send("tap clear");
            Assert.Contains("(pin: Cantina del Piave)", screen);
            // Selecting a pin opens its info window with name, address and phone. Tapping the
            // address and the phone lines hands them to the map and the dialer, and Opened records
            // both in tap order.
            screen = phone.Send("pin Latteria Friulana");
            Assert.Contains("info window:\n  Latteria Friulana\n  Via Roma 1, 33100 Udine (UD)\n  +39 0432 000001", screen);
            phone.Send("tap Via Roma");
            phone.Send("tap +39 0432");
            Assert.Equal(new[] { "map: 46.0626, 13.2357 Latteria Friulana (Driving)", "dial: +39 0432 000001" }, phone.Opened);
            // Tapping the name in the info window opens that producer's page and closes the
            // window.
            screen = phone.Send("tap Latteria Friulana");
            Assert.Contains("LATTERIA FRIULANA", screen);
            Assert.Contains("MONTASIO STAGIONATO", screen);
            Assert.DoesNotContain("info window:", screen);
        }

        [Fact]
        public void Search()
        {
            var phone = Phones.Started();
            phone.Send("tap search");
            // Fewer than three letters gives a hint instead of results, and an unmatched text
            // gives a no-results message quoting that text.
            Assert.Contains("Inserisci almeno 3 lettere", phone.Send("type mi"));
            Assert.Contains("Nessun risultato disponibile per \"xyz\"", phone.Send("type xyz"));
            var screen = phone.Send("type ros");
            // Suggestions list every term that contains the typed letters anywhere, not only those
            // that start with them.
            Assert.Contains("    prosecco\n    rosso\n    prosciutto\n", screen);
            // Picking a suggestion opens only the products matching that term.
            screen = phone.Send("tap rosso");
            Assert.Contains("RADICCHIO ROSSO", screen);
            Assert.DoesNotContain("PROSECCO", screen);
            Thread.Sleep(1000); // the entry takes input a second after the page shows
            // Once the entry takes input, the same tap no longer shows a result: the screen holds
            // the empty search entry and none of the earlier products.
            screen = phone.Send("tap rosso");
            Assert.Contains("[entry: Cerca...]", screen);
            Assert.DoesNotContain("RADICCHIO ROSSO", screen);
            // A second search picks a category term, whose result covers several products of that
            // kind and leaves out the others.
            phone.Send("type vin");
            screen = phone.Send("tap vino");
            Assert.Contains("PROSECCO FRIZZANTE", screen);
            Assert.Contains("RABOSO DEL PIAVE", screen);
            Assert.DoesNotContain("MELE DEL COLLIO", screen);
        }

        [Fact]
        public void MasterMenu()
        {
            // Each reopening of the menu reaches another top-level page, checked by a line that
            // only that page shows.
            var screen = Open(out var phone, "EVENTI");
            Assert.Contains("FESTA DEL FORMAGGIO", screen);
            phone.Send("menu");
            Assert.Contains("(pin: Orti del Sile)", phone.Send("tap MAPPA AZIENDE"));
            phone.Send("menu");
            Assert.Contains("ORDINA PER:", phone.Send("tap PRODOTTI"));
            phone.Send("menu");
            screen = phone.Send("tap CHI SIAMO");
            // The about text is shown with its markup turned into plain text, so no tags reach the
            // screen.
            Assert.Contains("Con Mangia Locale potrai fare la spesa direttamente nelle aziende agricole.", screen);
            Assert.DoesNotContain("<b>", screen);
            phone.Send("back");
            Assert.Contains("Tel: +39 000 000 0000", phone.Send("tap CONTATTI"));
            phone.Send("back");
            // The register entry hands a web address to the phone instead of showing a page, while
            // the privacy entry shows a page with an embedded web view.
            phone.Send("tap ISCRIVI AZIENDA");
            Assert.Equal(new[] { "uri: https://app.foodportal.example/registrazione" }, phone.Opened);
            screen = phone.Send("tap PRIVACY POLICY");
            Assert.StartsWith("PRIVACY POLICY\n(web: https://vendor.example/misc/foodportal/privacy.html)", screen);
        }

        [Fact]
        public void Events()
        {
            var screen = Open(out var phone, "EVENTI");
            // Each event shows its title, description, start date and end date in day/month/year
            // order; a one-day event repeats the same date.
            Assert.Contains("FESTA DEL FORMAGGIO\n    Degustazione di formaggi friulani.\n    12/10/2024\n    13/10/2024", screen);
            Assert.Contains("VENDEMMIA APERTA\n    Una giornata in cantina tra i filari.\n    21/09/2024\n    21/09/2024", screen);
            phone.Send("tap Vai all'evento");
            Assert.Equal(new[] { "uri: https://talvetia.example/eventi/vendemmia-aperta" }, phone.Opened);
        }

        [Fact]
        public void Contacts()
        {
            var screen = Open(out var phone, "CONTATTI");
            // The contact block puts address, phone, email and web on consecutive lines in that
            // order.
            Assert.Contains("Via Esempio 1 - 00000 - Città (XX)\nTel: +39 000 000 0000\nEmail: staff@produttori.example\nWeb: https://produttori.example", screen);
            // The write button composes an email with a fixed subject and the call button dials
            // the listed number; Opened records both in tap order.
            phone.Send("tap Scrivi");
            phone.Send("tap Chiama");
            Assert.Equal(new[] { "email: staff@produttori.example subject: Richiesta informazioni sul progetto TalveTia", "dial: +39 000 000 0000" }, phone.Opened);
        }
    }
}
