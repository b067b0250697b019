/*
 * Bindable product with derived discount and price values. Only IsPreferred raises change
 * notifications; the other setters and the computed properties notify nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Prism.Mvvm;

namespace TalveTia.Models
{
    public class Product : BindableBase
    {
        private static readonly CultureInfo _italian = CultureInfo.GetCultureInfo("it-IT");
        private List<string> _category = new List<string>();
        private bool _isPreferred;

        public string Id { get; set; }
        public long IdLong => long.TryParse(Id, out var id) ? id : 0;
        public string ProducerId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// Null is replaced by an empty list, so Category is never null.
        /// </summary>
        public List<string> Category { get => _category; set => _category = value ?? new List<string>(); }
        public int Discount { get; set; }
        /// <summary>
        /// A zero or negative discount counts as none.
        /// </summary>
        public bool HasDiscount => Discount > 0;
        public decimal BasePrice { get; set; }
        /// <summary>
        /// BasePrice 10.00 with Discount 25 gives 7.50; rounding to cents uses decimal's default
        /// to-even rule.
        /// </summary>
        public decimal DiscountedPrice => Math.Round(BasePrice * (100 - Discount) / 100, 2);
        /// <summary>
        /// Italian formatting uses a decimal comma, so the label reads "€ 7,50".
        /// </summary>
        public string BasePriceLabel => string.Format(_italian, "€ {0:0.00}", BasePrice);
        public string DiscountedPriceLabel => string.Format(_italian, "€ {0:0.00}", DiscountedPrice);
        /// <summary>
        /// NaN until a distance is set, meaning unknown; NaNToBoolConverter turns that into false.
        /// </summary>
        public double Distance { get; set; } = double.NaN;
        public bool IsPreferred { get => _isPreferred; set => SetProperty(ref _isPreferred, value); }
    }
}
