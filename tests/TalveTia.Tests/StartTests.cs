/*
 * Checks start-up and navigation against the running application. A phone with a saved location
 * must open the products page listing every product. Each named page must open with the view model
 * whose name is the page name plus "ViewModel". Each card template must show its product's name.
 * Services come from the application's Prism container, and navigation and view building run on
 * the UI thread through UiThread.Current.Invoke.
 */
using System.Collections.Generic;
using System.Linq;
using Prism;
using Prism.Navigation;
using TalveTia.DataTemplates;
using TalveTia.Interfaces;
using TalveTia.ViewModels;
using TalveTia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TalveTia.Tests
{
    public class StartTests
    {
        [Fact]
        public void SavedLocationOpensTheProducts()
        {
            // With the tutorial skipped and a location saved, start-up lands on the products page,
            // showing the city in upper case inside brackets.
            var screen = Phones.Located().Start();
            Assert.Contains("[UDINE]", screen);
            var main = Assert.IsType<MainPage>(Application.Current.MainPage);
            var products = Assert.IsType<ProductsPage>(Assert.IsType<NavigationPage>(main.Detail).CurrentPage);
            Assert.IsType<ProductsPageViewModel>(products.BindingContext);
            foreach (var product in Data<IDataManager>().GetProducts().Result)
            {
                // Each product name must appear upper-cased and end its own line, so a shorter
                // name can't pass by matching inside a longer one.
                Assert.Contains(product.Name.ToUpper() + "\n", screen);
                Assert.Contains(product.BasePriceLabel, screen);
            }
        }

        private static T Data<T>() => ((PrismApplicationBase)Application.Current).Container.Resolve<T>();

        [Theory]
        [InlineData("MainPage", "/MainPage/NavigationPage/ProductsPage")]
        [InlineData("ProductsPage", "ProductsPage")]
        [InlineData("DetailPage", "DetailPage")]
        [InlineData("ProducerDetailPage", "ProducerDetailPage")]
        [InlineData("ProducersMapPage", "ProducersMapPage")]
        [InlineData("LocateUserPage", "/LocateUserPage")]
        [InlineData("SearchPage", "SearchPage")]
        [InlineData("FavouritesPage", "FavouritesPage")]
        [InlineData("EventsPage", "EventsPage")]
        [InlineData("ProjectPage", "ProjectPage")]
        [InlineData("ContactsPage", "ContactsPage")]
        [InlineData("WebViewPage", "WebViewPage")]
        [InlineData("TutorialsPage", "/TutorialsPage")]
        public void EveryPageOpensWithItsViewModel(string page, string path)
        {
            var phone = Phones.Started();
            // Paths that start with '/' replace the whole navigation stack, and the others push
            // onto the current page.
            var navigation = UiThread.Current.Invoke(() => Data<INavigationService>().NavigateAsync(path));
            // The navigation task is checked only after Idle, once the queued UI work has had its
            // chance to finish.
            phone.Idle();
            Assert.True(navigation.IsCompletedSuccessfully);
            Assert.Null(UiThread.Current.LastError);
            // An absolute path changes MainPage, while a relative one changes the current page, so
            // the page is looked for in both.
            var shown = new List<Page> { Application.Current.MainPage, Application.CurrentPageOf(Application.Current) };
            var found = shown.First(p => p.GetType().Name == page);
            Assert.Equal(page + "ViewModel", found.BindingContext?.GetType().Name);
        }

        [Theory]
        [InlineData("productSmallTemplate", "102")]
        [InlineData("productMediumTemplate", "101")]
        [InlineData("productBigTemplate", "301")]
        [InlineData("productEshopSmallTemplate", "203")]
        [InlineData("productEshopMediumTemplate", "202")]
        [InlineData("productEshopBigTemplate", "201")]
        public void EveryCardTemplateShowsItsProduct(string key, string productId)
        {
            Phones.Located().Start();
            // The template is applied and its labels are read on the UI thread, since the view is
            // built there.
            var texts = UiThread.Current.Invoke(() =>
            {
                var data = Data<IDataManager>();
                var product = data.GetProduct(productId).Result;
                var dictionary = new TalveTia.DataTemplates.ProductTemplatesDictionary();
                var card = new ContentView
                {
                    BindingContext = new TemplateAdapter
                    {
                        Product = product,
                        Producer = data.GetProducer(product.ProducerId).Result,
                        ViewModel = (ProductsViewerViewModel)Application.CurrentPageOf(Application.Current).BindingContext,
                    },
                    ControlTemplate = (ControlTemplate)dictionary[key],
                };
                return Texts(card).ToList();
            });
            // Names are compared upper-cased because cards may show them in capitals. Labels with
            // null text pass through t?.ToUpper.
            Assert.Contains(Data<IDataManager>().GetProduct(productId).Result.Name.ToUpper(), texts.Select(t => t?.ToUpper()));
        }

        private static IEnumerable<string> Texts(Element element) =>
            (element is Label label ? new[] { label.Text } : new string[0]).Concat(element.LogicalChildren.SelectMany(Texts));
    }
}
