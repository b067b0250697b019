/*
 * Chooses one of six card templates for a TemplateAdapter. A product without a discount gets the
 * small card, one from BigCardDiscount percent on gets the big card, and one in between gets the
 * medium card. Each has an e-shop variant, used when the producer has an e-shop page.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TalveTia.DataTemplates
{
    public class ControlTemplateConverter : Converters.OneWayConverter
    {
        // the rule for discounted products: from this discount (percent) on the card is big, below it medium
        public const int BigCardDiscount = 30;

        public ControlTemplate ProductBigTemplate { get; set; }
        public ControlTemplate ProductMediumTemplate { get; set; }
        public ControlTemplate ProductSmallTemplate { get; set; }
        public ControlTemplate ProductEshopBigTemplate { get; set; }
        public ControlTemplate ProductEshopMediumTemplate { get; set; }
        public ControlTemplate ProductEshopSmallTemplate { get; set; }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-adapter values and adapters without a product get no template.
            if (!(value is TemplateAdapter adapter) || adapter.Product == null)
                return null;
            // A missing producer counts as having no e-shop.
            var eshop = !string.IsNullOrEmpty(adapter.Producer?.EShopPage);
            if (!adapter.Product.HasDiscount)
                return eshop ? ProductEshopSmallTemplate : ProductSmallTemplate;
            // A discount of 30 gives the big card; 29 gives the medium one.
            if (adapter.Product.Discount >= BigCardDiscount)
                return eshop ? ProductEshopBigTemplate : ProductBigTemplate;
            return eshop ? ProductEshopMediumTemplate : ProductMediumTemplate;
        }
    }
}
