// Stand-in for PanCardView (CardsView): CarouselView shows its current item (the item itself when it is a view, else
// a view from ItemTemplate) as a child, beside its controls; the arrow controls' images move to the previous/next item.
using System.Collections;
using PanCardView.EventArgs;
using Xamarin.Forms;

namespace PanCardView
{
    public delegate void CardsViewItemAppearingHandler(CardsView view, ItemAppearingEventArgs args);

    public delegate void CardsViewItemDisappearingHandler(CardsView view, ItemDisappearingEventArgs args);

    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CardsView),
            propertyChanged: (b, o, n) => ((CardsView)b).ShowCurrent());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).ShowCurrent());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView));
        private object _currentItem;
        private int _currentIndex;

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public View CurrentView { get; private set; }

        public event CardsViewItemAppearingHandler ItemAppearing;

        public event CardsViewItemDisappearingHandler ItemDisappearing;

        // Moves by the given number of items, going round at the ends.
        public void Move(int by)
        {
            var count = ItemsSource?.Count ?? 0;
            if (count > 0) SelectedIndex = ((SelectedIndex + by) % count + count) % count;
        }

        private void ShowCurrent()
        {
            var items = ItemsSource;
            var index = SelectedIndex;
            var item = items != null && index >= 0 && index < items.Count ? items[index] : null;
            if (CurrentView != null)
            {
                Children.Remove(CurrentView);
                ItemDisappearing?.Invoke(this, new ItemDisappearingEventArgs(_currentIndex, _currentItem));
            }
            _currentItem = item;
            _currentIndex = index;
            // Only the current item gets a view, made anew on every change; the library's
            // CardsView also keeps views for the neighbouring cards so they can be panned into
            // place.
            CurrentView = item as View ?? (item != null ? ItemTemplate?.CreateContent() as View : null);
            if (CurrentView == null) return;
            if (!(item is View)) CurrentView.BindingContext = item;
            Children.Insert(0, CurrentView);
            ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(index, item));
        }
    }

    public class CarouselView : CardsView { }
}

namespace PanCardView.EventArgs
{
    public class ItemAppearingEventArgs : System.EventArgs
    {
        public ItemAppearingEventArgs(int index, object item)
        {
            Index = index;
            Item = item;
        }

        public int Index { get; }

        public object Item { get; }
    }

    public class ItemDisappearingEventArgs : ItemAppearingEventArgs
    {
        public ItemDisappearingEventArgs(int index, object item) : base(index, item) { }
    }
}

namespace PanCardView.Extensions
{
    // (The app only names this namespace.)
    public static class CardsViewExtensions { }
}

namespace PanCardView.Controls
{
    public abstract class ArrowControl : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ArrowControl),
            propertyChanged: (b, o, n) => ((ArrowControl)b)._image.Source = (ImageSource)n);
        private readonly Image _image = new Image();

        protected ArrowControl(int step)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => (Parent as CardsView)?.Move(step);
            _image.GestureRecognizers.Add(tap);
            Content = _image;
        }

        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
    }

    public class LeftArrowControl : ArrowControl
    {
        public LeftArrowControl() : base(-1) { }
    }

    public class RightArrowControl : ArrowControl
    {
        public RightArrowControl() : base(1) { }
    }

    /// <summary>
    /// Draws nothing, and both styles are only stored; the library's control shows one indicator
    /// per item and styles the selected one.
    /// </summary>
    public class IndicatorsControl : View
    {
        public Style SelectedIndicatorStyle { get; set; }

        public Style UnselectedIndicatorStyle { get; set; }
    }
}
