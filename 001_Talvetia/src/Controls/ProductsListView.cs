/*
 * List view that takes a flat list of product adapters and shows them as rows of cards. Setting
 * ProductsList regroups the adapters into MultiProductRow items and makes those the ItemsSource,
 * so each new list replaces the rows; a null list clears them. Rows keep their own heights and
 * have no separators.
 */
using System.Collections;
using System.Collections.Generic;
using TalveTia.DataTemplates;
using Xamarin.Forms;

namespace TalveTia.Controls
{
    public class ProductsListView : ListView
    {
        public static readonly BindableProperty ProductsListProperty = BindableProperty.Create(nameof(ProductsList), typeof(List<TemplateAdapter>), typeof(ProductsListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ProductsListView)bindable).ItemsSource = ToRows((List<TemplateAdapter>)newValue));

        public List<TemplateAdapter> ProductsList
        {
            get => (List<TemplateAdapter>)GetValue(ProductsListProperty);
            set => SetValue(ProductsListProperty, value);
        }

        public ProductsListView()
        {
            HasUnevenRows = true;
            SeparatorVisibility = SeparatorVisibility.None;
        }

        // a discounted product gets a row of its own, the others are paired in order
        private static List<MultiProductRow> ToRows(List<TemplateAdapter> adapters)
        {
            if (adapters == null)
                return null;
            var rows = new List<MultiProductRow>();
            foreach (var adapter in adapters)
            {
                var last = rows.Count > 0 ? rows[rows.Count - 1] : null;
                // A plain product joins the previous row only when that row holds one plain
                // product. For example, plain, plain, discounted, plain gives [plain+plain],
                // [discounted], [plain].
                if (!adapter.Product.HasDiscount && last != null && last.second == null && !last.first.Product.HasDiscount)
                    last.second = adapter;
                else
                    rows.Add(new MultiProductRow { first = adapter });
            }
            return rows;
        }

        public void ScrollToTop()
        {
            // Jumps to the first row without animation; does nothing when there are no rows or
            // ItemsSource is not a list.
            if (ItemsSource is IList rows && rows.Count > 0)
                ScrollTo(rows[0], ScrollToPosition.Start, false);
        }
    }
}
