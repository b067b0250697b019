/*
 * XAML markup extension giving a list cell's height: 200 per card row, times the row count in
 * Text.
 */
using System;
using System.Globalization;
using Xamarin.Forms.Xaml;

namespace TalveTia.Controls
{
    public class CellHeightExtension : IMarkupExtension
    {
        public const double RowHeight = 200;

        // number of card rows ("1" or "2")
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) => Height(Text);

        /// <summary>
        /// Null counts as one row, so "2" gives 400 and no Text gives 200; non-numeric text throws.
        /// </summary>
        public static double Height(object rows) => RowHeight * Convert.ToDouble(rows ?? 1, CultureInfo.InvariantCulture);
    }
}
