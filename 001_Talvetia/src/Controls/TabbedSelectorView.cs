/*
 * Horizontal tab strip: an optional small title label, then one tappable label for each string in
 * Tabs. A change to any of the four bindable properties rebuilds every child from scratch. Tapping
 * a label writes its index to SelectedTab, whose two-way binding carries the choice back to the
 * source and whose change triggers the rebuild that restyles the chosen tab.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace TalveTia.Controls
{
    public class TabbedSelectorView : StackLayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(TabbedSelectorView), null, propertyChanged: Rebuild);
        public static readonly BindableProperty TabHeightProperty = BindableProperty.Create(nameof(TabHeight), typeof(double), typeof(TabbedSelectorView), 50d, propertyChanged: Rebuild);
        public static readonly BindableProperty TabsProperty = BindableProperty.Create(nameof(Tabs), typeof(IList<string>), typeof(TabbedSelectorView), null, propertyChanged: Rebuild);
        /// <summary>
        /// Two-way by default so that a tap updates the bound source; the default 0 selects the
        /// first tab.
        /// </summary>
        public static readonly BindableProperty SelectedTabProperty = BindableProperty.Create(nameof(SelectedTab), typeof(int), typeof(TabbedSelectorView), 0, BindingMode.TwoWay, propertyChanged: Rebuild);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public double TabHeight { get => (double)GetValue(TabHeightProperty); set => SetValue(TabHeightProperty, value); }
        public IList<string> Tabs { get => (IList<string>)GetValue(TabsProperty); set => SetValue(TabsProperty, value); }
        public int SelectedTab { get => (int)GetValue(SelectedTabProperty); set => SetValue(SelectedTabProperty, value); }

        public TabbedSelectorView()
        {
            Orientation = StackOrientation.Horizontal;
        }

        /// <summary>
        /// Clears and recreates all children, so anything set on the old labels is lost on every
        /// property change.
        /// </summary>
        private static void Rebuild(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (TabbedSelectorView)bindable;
            view.Children.Clear();
            if (!string.IsNullOrEmpty(view.Title))
                view.Children.Add(new Label { Text = view.Title, FontSize = 12, VerticalTextAlignment = TextAlignment.Center });
            // A null Tabs list gives a strip holding only the title.
            for (var i = 0; i < (view.Tabs?.Count ?? 0); i++)
            {
                // Copies the loop counter because the lambda below would otherwise see the shared
                // variable's final value, and every tab would select Tabs.Count.
                var index = i;
                // A SelectedTab outside 0..Count-1, such as -1, leaves every tab grey and regular.
                var tab = new Label
                {
                    Text = view.Tabs[i],
                    HeightRequest = view.TabHeight,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = i == view.SelectedTab ? Color.FromHex("#64B400") : Color.Gray,
                    FontAttributes = i == view.SelectedTab ? FontAttributes.Bold : FontAttributes.None
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, args) => view.SelectedTab = index;
                tab.GestureRecognizers.Add(tap);
                view.Children.Add(tab);
            }
        }
    }
}
