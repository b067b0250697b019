/*
 * One-way value converters for XAML bindings, all built on OneWayConverter, so converting back
 * always throws NotSupportedException. Many turn null or unexpected input into a neutral value
 * instead of failing. DiscountToSizeConverter reuses ControlTemplateConverter.BigCardDiscount, and
 * CellHeightConverter reuses CellHeightExtension.Height, so card spans and heights follow the same
 * thresholds as the template choice and the XAML row heights.
 */
using System;
using System.Collections;
using System.Globalization;
using TalveTia.Controls;
using TalveTia.DataTemplates;
using TalveTia.Models;
using TalveTia.Utils;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace TalveTia.Converters
{
    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class AllCapConverter : OneWayConverter
    {
        /// <summary>
        /// Null stays null; upper-casing follows the current culture, not the culture argument.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString().ToUpper();
    }

    public class BoolNegateConverter : OneWayConverter
    {
        /// <summary>
        /// Only a true bool gives false; false, null and non-bool values all give true.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    // true when the value is present (not null, not blank, not an empty list); any parameter negates
    public class NullToBoolConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A whitespace-only string counts as absent, and a collection is judged by its Count.
            // Any other non-null value, even 0 or false, counts as present.
            var present = value is string s ? !string.IsNullOrWhiteSpace(s) : value is ICollection c ? c.Count > 0 : value != null;
            // Only whether a parameter is given matters, not its value, so "False" also negates.
            return parameter == null ? present : !present;
        }
    }

    // value (as string, null as "") equals the parameter; a leading '!' negates
    public class StringComparerConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var expected = parameter as string ?? "";
            var negate = expected.StartsWith("!");
            // Strings are compared ordinally. For example, parameter "!Home" with value "Home"
            // gives false, and a null value matches a missing or empty parameter.
            var equal = (System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? "") == (negate ? expected.Substring(1) : expected);
            return equal != negate;
        }
    }

    public class NaNToBoolConverter : OneWayConverter
    {
        /// <summary>
        /// Only boxed doubles pass; NaN, null, int or float values give false.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is double d && !double.IsNaN(d);
    }

    public class ImageSourceToToggleConverter : OneWayConverter
    {
        /// <summary>
        /// Any non-bool value picks the black-and-white image, as false does.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ImageSource.FromFile(value is bool b && b ? "preferred_rgb" : "preferred_bw");
    }

    public class MultiplyConverter : OneWayConverter
    {
        /// <summary>
        /// No parameter multiplies by 1. For example, value 3 with parameter "0.5" gives 1.5; the
        /// parameter is parsed invariantly, so the decimal separator must be '.'.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * double.Parse(parameter?.ToString() ?? "1", CultureInfo.InvariantCulture);
    }

    public class LocationToPositionConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is Location location ? new Position(location.Latitude, location.Longitude) : default(Position);
    }

    public class PinIconConverter : OneWayConverter
    {
        /// <summary>
        /// Only Producer items get the "pin" bundle icon; any other value gives null.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Producer ? BitmapDescriptorFactory.FromBundle("pin") : null;
    }

    public class UnboxMapClickedEventArgsConverter : OneWayConverter
    {
        /// <summary>
        /// Copies the tapped point's coordinates into a new Location; any other value gives null.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is MapClickedEventArgs args ? new Location { Latitude = args.Point.Latitude, Longitude = args.Point.Longitude } : null;
    }

    // 0 when the value equals the parameter, else the offers banner's height
    public class HeaderHeightRequestConverter : OneWayConverter
    {
        public const double BannerHeight = 120;

        /// <summary>
        /// Compares string forms, so an enum value matches its name given as parameter; two nulls
        /// also give 0.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Equals(value?.ToString(), parameter?.ToString()) ? 0d : BannerHeight;
    }

    public class StringCombineConverter : OneWayConverter
    {
        /// <summary>
        /// The parameter is the format pattern, so "{0} km" with 5 gives "5 km"; without one, the
        /// value is just turned into text.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => string.Format(parameter as string ?? "{0}", value);
    }

    // no discount: half width; below ControlTemplateConverter.BigCardDiscount: full width; from it on: full width, two rows
    public class DiscountToSizeConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as 0. For example, 10 gives Double, 30 or more gives Quad, and 0 or
            // below gives Single.
            var discount = System.Convert.ToInt32(value ?? 0, CultureInfo.InvariantCulture);
            return discount <= 0 ? SpanSize.Single : discount >= ControlTemplateConverter.BigCardDiscount ? SpanSize.Quad : SpanSize.Double;
        }
    }

    public class CellHeightConverter : OneWayConverter
    {
        /// <summary>
        /// Uses the same rule as the XAML extension, so 2 rows give 400.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => CellHeightExtension.Height(value);
    }
}
