using Xunit;

namespace TalveTia.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshStartShowsTheTutorial()
        {
            var screen = Phones.Fresh().Start();
            Assert.Contains("[SALTA IL TUTORIAL]", screen);
        }

        [Fact]
        public void SavedLocationOpensTheProducts()
        {
            var screen = Phones.Located().Start();
            Assert.Contains("[UDINE]", screen);
        }
    }
}
