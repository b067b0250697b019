/*
 * Tests the app's converters, product model, data loading, search tags, distance, list row
 * building, card template choice and map recentering directly, with no phone screen, each against
 * fixed inputs and worked expected values. Converters are called through one helper, with the
 * invariant culture and object as the target type. Tests that read or write saved data first point
 * the static DeviceHost.DataDirectory at a new temporary folder. The assembly runs its tests one
 * at a time, so that shared setting and MetaDataManager's static tags are not changed by another
 * test while one runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TalveTia.Controls;
using TalveTia.Converters;
using TalveTia.DataTemplates;
using TalveTia.Models;
using TalveTia.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TalveTia.Tests
{
    // The app's own rules that need no screen.
    public class RulesTests
    {
        /// <summary>
        /// Passes the invariant culture, so results don't depend on the machine's locale.
        /// </summary>
        private static object Convert(IValueConverter converter, object value, object parameter = null) =>
            converter.Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);

        /// <summary>
        /// Null, empty and blank strings count as missing, and any other value, 0 included, as
        /// present. A non-null parameter inverts the answer, so null with "x" gives true.
        /// </summary>
        [Theory]
        [InlineData(null, null, false)]
        [InlineData("", null, false)]
        [InlineData("  ", null, false)]
        [InlineData("Udine", null, true)]
        [InlineData(0, null, true)]
        [InlineData(null, "x", true)]
        [InlineData("Udine", "x", false)]
        public void NullToBoolTellsWhetherAValueIsPresent(object value, object parameter, bool expected) =>
            Assert.Equal(expected, Convert(new NullToBoolConverter(), value, parameter));

        [Fact]
        public void NullToBoolCountsAnEmptyListAsMissing()
        {
            // An empty list counts as missing, just as null does.
            Assert.Equal(false, Convert(new NullToBoolConverter(), new List<string>()));
            Assert.Equal(true, Convert(new NullToBoolConverter(), new List<string> { "vino" }));
        }

        /// <summary>
        /// The result is true when the value's text equals the parameter, and a leading '!' negates
        /// the comparison. The number 2 matches "2". A bare "!" gives false for null and true for a
        /// non-empty string.
        /// </summary>
        [Theory]
        [InlineData("main", "main", true)]
        [InlineData("search", "main", false)]
        [InlineData("Offerte", "!Offerte", false)]
        [InlineData("vino", "!Offerte", true)]
        [InlineData(2, "2", true)]
        [InlineData(2, "!2", false)]
        [InlineData(null, "!", false)]
        [InlineData("https://talvetia.example/img/a.jpg", "!", true)]
        public void StringComparerMatchesTheParameter(object value, string parameter, bool expected) =>
            Assert.Equal(expected, Convert(new StringComparerConverter(), value, parameter));

        /// <summary>
        /// The value is multiplied by the parameter read as a number: an int 3 times "1.5" gives
        /// 4.5. A null parameter leaves the value unchanged.
        /// </summary>
        [Theory]
        [InlineData(200d, "0.5", 100d)]
        [InlineData(3, "1.5", 4.5)]
        [InlineData(7d, null, 7d)]
        public void MultiplyScalesTheValue(object value, string parameter, double expected) =>
            Assert.Equal(expected, Convert(new MultiplyConverter(), value, parameter));

        /// <summary>
        /// The banner height drops to 0 only when the value equals the parameter. Null counts as
        /// different, so the banner stays.
        /// </summary>
        [Theory]
        [InlineData("Offerte", "Offerte", 0d)]
        [InlineData("vino", "Offerte", HeaderHeightRequestConverter.BannerHeight)]
        [InlineData(null, "Offerte", HeaderHeightRequestConverter.BannerHeight)]
        public void HeaderHeightHidesTheBannerOnItsValue(object value, string parameter, double expected) =>
            Assert.Equal(expected, Convert(new HeaderHeightRequestConverter(), value, parameter));

        /// <summary>
        /// Attribute arguments can't be decimal, so prices arrive as double and are cast. Worked:
        /// 18.5 less 20% is 14.8, and 4.2 less 40% is 4.2 × 0.6 = 2.52. A 0 discount gives
        /// HasDiscount false and an unchanged price.
        /// </summary>
        [Theory]
        [InlineData("101", 18.5, 20, true, 14.8, "€ 18,50", "€ 14,80", 101)]
        [InlineData("102", 9.0, 0, false, 9.0, "€ 9,00", "€ 9,00", 102)]
        [InlineData("x", 4.2, 40, true, 2.52, "€ 4,20", "€ 2,52", 0)]
        public void ProductComputesItsPricesAndLabels(string id, double basePrice, int discount, bool hasDiscount,
            double discounted, string baseLabel, string discountedLabel, long idLong)
        {
            var product = new Product { Id = id, BasePrice = (decimal)basePrice, Discount = discount };
            Assert.Equal(hasDiscount, product.HasDiscount);
            Assert.Equal((decimal)discounted, product.DiscountedPrice);
            Assert.Equal(baseLabel, product.BasePriceLabel);
            Assert.Equal(discountedLabel, product.DiscountedPriceLabel);
            // A non-numeric id such as "x" gives IdLong 0.
            Assert.Equal(idLong, product.IdLong);
            // Distance stays NaN until something computes it.
            Assert.True(double.IsNaN(product.Distance));
        }

        [Fact]
        public async System.Threading.Tasks.Task FileManagerReadsTheDataAndKeepsFavouritesForANewManager()
        {
            DeviceHost.DataDirectory = Path.Combine(Path.GetTempPath(), "talvetia-tests", Guid.NewGuid().ToString("N"));
            var files = new FileManager();
            var products = await files.GetProducts();
            Assert.Contains(products, p => p.Name == "Montasio stagionato" && p.BasePrice == 18.50m && p.Discount == 20);
            Assert.All(products, p => Assert.False(p.IsPreferred));
            Assert.Equal("Via Roma 1, 33100 Udine (UD)", (await files.GetProducer("1")).Address);
            Assert.Equal(2, (await files.GetEvents()).Count);
            Assert.Contains("vino", await files.GetCategories());

            (await files.GetProduct("201")).IsPreferred = true;
            (await files.GetProducer("2")).IsPreferred = true;
            files.SaveFavourites();

            // A second manager over the same directory must read back exactly the saved product
            // and producer.
            var again = new FileManager();
            Assert.Equal(new[] { "201" }, (await again.GetProducts()).Where(p => p.IsPreferred).Select(p => p.Id));
            Assert.Equal(new[] { "2" }, (await again.GetProducers()).Where(p => p.IsPreferred).Select(p => p.Id));
        }

        [Fact]
        public void MetaDataManagerCollectsTagsWithoutLinkWords()
        {
            // Tags are lower-cased words of the text, with the link words "di" and "e" dropped.
            MetaDataManager.CollectTagsFromText("Miele di acacia e castagno");
            var tags = MetaDataManager.Tags;
            Assert.Contains("miele", tags);
            Assert.Contains("castagno", tags);
            Assert.DoesNotContain("di", tags);
            Assert.DoesNotContain("e", tags);
            // The query is trimmed and matched regardless of case as a fragment of a tag. Tags is
            // static, so a tag from another test that contains "casta" would also appear here.
            Assert.Equal(new[] { "castagno" }, MetaDataManager.GetMatchingTags(" CASTA "));
            // A null query gives null, not an empty list.
            Assert.Null(MetaDataManager.GetMatchingTags(null));
        }

        [Fact]
        public void GetDistanceIsNaNWithoutALocationAndKilometresWithOne()
        {
            DeviceHost.DataDirectory = Path.Combine(Path.GetTempPath(), "talvetia-tests", Guid.NewGuid().ToString("N"));
            var geolocation = new GeolocationManager();
            Assert.True(double.IsNaN(geolocation.GetDistance(46, 13)));
            geolocation.CurrentLocation = new Location { Latitude = 45, Longitude = 13 };
            // One degree of latitude on a sphere of about 6371 km is 6371 × π / 180 ≈ 111.19 km.
            // It is compared to one decimal place.
            Assert.Equal(111.19, geolocation.GetDistance(46, 13), 1);
        }

        /// <summary>
        /// A card reduced to the two facts the list and template rules read: the discount and the
        /// e-shop page.
        /// </summary>
        private static TemplateAdapter Adapter(int discount, string eshop = null) =>
            new TemplateAdapter { Product = new Product { Discount = discount }, Producer = new Producer { EShopPage = eshop } };

        [Fact]
        public void ProductsListViewPairsUndiscountedProductsAndGivesDiscountedOnesARow()
        {
            // Worked: 0,0 share a row; the next 0 stands alone because 20 follows it; 20 and 35
            // each get their own row; the 0 between them and the trailing 0 also stand alone.
            var adapters = new[] { 0, 0, 0, 20, 0, 35, 0 }.Select(d => Adapter(d)).ToList();
            // Assigning ProductsList fills ItemsSource with the built rows.
            var rows = (List<MultiProductRow>)new ProductsListView { ProductsList = adapters }.ItemsSource;
            Assert.Equal(new[] { "0+0", "0", "20", "0", "35", "0" },
                rows.Select(r => r.first.Product.Discount + (r.second == null ? "" : "+" + r.second.Product.Discount)));
        }

        [Theory]
        [InlineData(0, null, "ProductSmallTemplate")]
        [InlineData(0, "", "ProductSmallTemplate")]
        [InlineData(0, "https://shop", "ProductEshopSmallTemplate")]
        [InlineData(15, null, "ProductMediumTemplate")]
        [InlineData(15, "https://shop", "ProductEshopMediumTemplate")]
        [InlineData(ControlTemplateConverter.BigCardDiscount, null, "ProductBigTemplate")]
        [InlineData(40, "https://shop", "ProductEshopBigTemplate")]
        public void TemplateConverterPicksTheCardKind(int discount, string eshop, string expected)
        {
            var converter = new ControlTemplateConverter();
            var properties = typeof(ControlTemplateConverter).GetProperties().Where(p => p.PropertyType == typeof(ControlTemplate)).ToList();
            // Every template property gets its own new instance, so the returned object identifies
            // by reference which property the converter picked.
            properties.ForEach(p => p.SetValue(converter, new ControlTemplate()));
            // Card size follows the discount: 0 gives small, 15 medium, and BigCardDiscount or 40
            // big. A non-empty EShopPage selects the e-shop variant, while "" counts as none.
            var chosen = Convert(converter, Adapter(discount, eshop));
            Assert.Equal(expected, properties.Single(p => p.GetValue(converter) == chosen).Name);
            Assert.Null(Convert(converter, null));
        }

        [Fact]
        public void SearchTagsKeepNoEmptyWords()
        {
            // Commas and full stops next to words must not leave empty tags behind.
            MetaDataManager.CollectTagsFromText("Montasio, stagionato.");
            Assert.DoesNotContain("", MetaDataManager.Tags);
        }

        [Fact]
        public void RecenterSpansThePinsInKilometers()
        {
            var map = new Xamarin.Forms.GoogleMaps.Map();
            map.Recenter(new List<Xamarin.Forms.GoogleMaps.Position> { new(46.0626, 13.2357), new(45.6296, 12.2430) });
            // With no UI thread started, the ?. skips this flush.
            UiThread.Current?.Invoke(() => { }); // the move is queued on the UI thread
            Assert.Equal(91, Math.Round(map.VisibleRegion.Radius.Meters / 1000)); // Udine to Roncade
        }
    }
}
