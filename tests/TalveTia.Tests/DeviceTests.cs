using Xunit;

namespace TalveTia.Tests
{
    // The app as the device starts it: the head's renderers answer the menu, HTML labels and map pins.
    public class DeviceTests
    {
        [Fact]
        public void MenuOnTheProductsShowsTheMasterMenu()
        {
            var phone = Phones.Located();
            Assert.DoesNotContain("MAPPA AZIENDE", phone.Start());
            var screen = phone.Send("menu");
            foreach (var entry in new[] { "PRODOTTI", "MAPPA AZIENDE", "EVENTI", "CHI SIAMO", "CONTATTI", "ISCRIVI AZIENDA", "PRIVACY POLICY" })
            {
                Assert.Contains("\n" + entry + "\n", screen);
            }
        }

        [Fact]
        public void ProductDescriptionShowsAsPlainText()
        {
            var phone = Phones.Started();
            var screen = phone.Send("tap MONTASIO STAGIONATO");
            Assert.Contains("\nMontasio stagionato 12 mesi.\n", screen);
            Assert.DoesNotContain("<", screen);
        }

        [Fact]
        public void PinShowsTheProducerNameAddressAndPhone()
        {
            var phone = Phones.Started();
            phone.Send("menu");
            Assert.Contains("(pin: Latteria Friulana)", phone.Send("tap MAPPA AZIENDE"));
            var screen = phone.Send("pin Latteria Friulana");
            Assert.Contains("info window:\n  Latteria Friulana\n  Via Roma 1, 33100 Udine (UD)\n  +39 0432 000001\n", screen);
        }
    }
}
