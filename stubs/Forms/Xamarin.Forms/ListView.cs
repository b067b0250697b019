// Stand-in for Xamarin.Forms: ListView (a cell per item from ItemTemplate or a DataTemplateSelector, header,
// collection change notifications, taps) and its cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Cell : Element
    {
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        private View _view;

        public View View
        {
            get => _view;
            set
            {
                if (_view == value) return;
                RemoveLogicalChild(_view);
                _view = value;
                AddLogicalChild(value);
                OnPropertyChanged();
            }
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object item) { Item = item; }
        public object Item { get; }
    }

    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).SourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).Rebuild());
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).HeaderChanged());
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).HeaderChanged());
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);

        private Element _header;
        private Cell[] _cells = new Cell[0];
        private INotifyCollectionChanged _observed;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        // One cell per item, in order.
        public IReadOnlyList<Cell> Cells => _cells;

        // No scrolling: every cell is always listed.
        public void ScrollTo(object item, ScrollToPosition position, bool animated) { }

        // A tap on the row at index (the device and tests call this): raises ItemTapped.
        public void NotifyRowTapped(int index, Cell cell = null)
        {
            var cells = _cells;
            if (cell == null && index >= 0 && index < cells.Length) cell = cells[index];
            // Only ItemTapped is raised here. Unlike the library, a tap neither sets a selected
            // item nor raises ItemSelected, whatever SelectionMode holds.
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(cell?.BindingContext));
        }

        private void SourceChanged(IEnumerable old, IEnumerable source)
        {
            if (_observed != null) _observed.CollectionChanged -= OnCollectionChanged;
            _observed = source as INotifyCollectionChanged;
            if (_observed != null) _observed.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        /// <summary>
        /// Any change, even a single added item, rebuilds the whole list and replaces every cell,
        /// where the library applies the change to the cells it already has.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        private void Rebuild()
        {
            var old = _cells;
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var cells = items.Select(CreateCell).ToArray();
            _cells = cells;
            foreach (var c in old) { RemoveLogicalChild(c); c.Discard(); }
            foreach (var c in cells) AddLogicalChild(c);
        }

        private Cell CreateCell(object item)
        {
            var template = DataTemplateSelector.Select(ItemTemplate, item, this);
            var content = template?.CreateContent();
            // With no template, this stub makes a ViewCell holding a Label with the item's
            // ToString(), where the library makes a TextCell with that text.
            var cell = content as Cell ?? new ViewCell { View = content as View ?? new Label { Text = item?.ToString() } };
            cell.BindingContext = item;
            return cell;
        }

        private void HeaderChanged()
        {
            if (_header != null) RemoveLogicalChild(_header);
            _header = null;
            var header = Header;
            if (HeaderTemplate != null)
            {
                _header = DataTemplateSelector.Select(HeaderTemplate, header, this)?.CreateContent() as Element;
                if (_header != null && header != null) _header.BindingContext = header;
            }
            else if (header is View v) _header = v;
            else if (header != null) _header = new Label { Text = header.ToString() };
            if (_header != null) AddLogicalChild(_header, 0);
        }
    }
}
