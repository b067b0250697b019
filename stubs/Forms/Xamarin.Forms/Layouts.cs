// Stand-in for Xamarin.Forms: layouts (Layout, Layout<T>, StackLayout, Grid with its definitions and attached
// properties, AbsoluteLayout, ScrollView, Frame). No measuring: children are kept in order as logical children
// (a grid with only absolute columns or rows asks for their sum).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
        public static readonly BindableProperty CascadeInputTransparentProperty = BindableProperty.Create(nameof(CascadeInputTransparent), typeof(bool), typeof(Layout), true);

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public bool CascadeInputTransparent { get => (bool)GetValue(CascadeInputTransparentProperty); set => SetValue(CascadeInputTransparentProperty, value); }

        public IReadOnlyList<Element> Children => LogicalChildren;

        /// <summary>
        /// Does nothing here, while in Xamarin.Forms it invalidates the measure and schedules a new
        /// layout.
        /// </summary>
        protected virtual void InvalidateLayout() { }

        internal void ChildrenChanged() => InvalidateLayout();
    }

    public class ElementCollection<T> : IList<T> where T : Element
    {
        private readonly List<T> _items = new List<T>();
        internal readonly Layout Owner;

        internal ElementCollection(Layout owner) { Owner = owner; }

        public T this[int index]
        {
            get => _items[index];
            set { RemoveAt(index); Insert(index, value); }
        }

        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => Insert(_items.Count, item);

        public void Insert(int index, T item)
        {
            if (item == null) return;
            lock (_items) _items.Insert(index, item);
            Owner.AddLogicalChild(item, index);
            Owner.ChildrenChanged();
        }

        public bool Remove(T item)
        {
            bool removed;
            lock (_items) removed = _items.Remove(item);
            if (!removed) return false;
            Owner.RemoveLogicalChild(item);
            Owner.ChildrenChanged();
            return true;
        }

        public void RemoveAt(int index) => Remove(_items[index]);

        public void Clear()
        {
            foreach (var item in _items.ToList()) Remove(item);
        }

        public bool Contains(T item) => _items.Contains(item);
        public int IndexOf(T item) => _items.IndexOf(item);
        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() { lock (_items) return _items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        private readonly ElementCollection<T> _children;

        protected Layout() { _children = CreateChildren(); }

        internal virtual ElementCollection<T> CreateChildren() => new ElementCollection<T>(this);

        public new IList<T> Children => _children;
    }

    public enum StackOrientation { Vertical, Horizontal }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public sealed class RowDefinitionCollection : List<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection),
            typeof(Grid), null, defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection),
            typeof(Grid), null, defaultValueCreator: b => new ColumnDefinitionCollection());

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }

        internal override ElementCollection<View> CreateChildren() => new GridElementCollection(this);

        // Without a size request, a grid whose columns (rows) all have absolute sizes asks for their sum.
        internal override (double Width, double Height) SizeRequest => (WidthRequest >= 0 ? WidthRequest : Absolute(ColumnDefinitions.Select(c => c.Width)),
            HeightRequest >= 0 ? HeightRequest : Absolute(RowDefinitions.Select(r => r.Height)));

        private static double Absolute(IEnumerable<GridLength> lengths) =>
            lengths.Any() && lengths.All(l => l.GridUnitType == GridUnitType.Absolute) ? lengths.Sum(l => l.Value) : -1;

        public new IGridList<View> Children => (IGridList<View>)base.Children;

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int right, int top, int bottom);
        }

        private sealed class GridElementCollection : ElementCollection<View>, IGridList<View>
        {
            public GridElementCollection(Layout owner) : base(owner) { }

            /// <summary>
            /// Xamarin.Forms throws for a null view, a negative left or top, or right not above
            /// left or bottom not above top; here a null view is ignored and a span of zero or less
            /// becomes 1.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                if (view == null) return;
                SetRow(view, top);
                SetColumn(view, left);
                SetRowSpan(view, Math.Max(1, bottom - top));
                SetColumnSpan(view, Math.Max(1, right - left));
                Add(view);
            }
        }
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        /// <summary>
        /// Lacks XProportional, YProportional and SizeProportional, which Xamarin.Forms defines as
        /// 1, 2 and 12.
        /// </summary>
        None = 0, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, All = ~0
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static double AutoSize => -1;

        /// <summary>
        /// There are only setters; Xamarin.Forms also has GetLayoutBounds and GetLayoutFlags.
        /// </summary>
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        internal override ElementCollection<View> CreateChildren() => new AbsoluteElementCollection(this);

        public new IAbsoluteList<View> Children => (IAbsoluteList<View>)base.Children;

        public interface IAbsoluteList<T> : IList<T> where T : View
        {
            void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None);
        }

        private sealed class AbsoluteElementCollection : ElementCollection<View>, IAbsoluteList<View>
        {
            public AbsoluteElementCollection(Layout owner) : base(owner) { }

            public void Add(View view, Rectangle bounds, AbsoluteLayoutFlags flags = AbsoluteLayoutFlags.None)
            {
                SetLayoutBounds(view, bounds);
                SetLayoutFlags(view, flags);
                Add(view);
            }
        }
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : Layout
    {
        /// <summary>
        /// Only the content is kept; Xamarin.Forms' ScrollView also has Orientation, ScrollX,
        /// ScrollY, Scrolled and ScrollToAsync.
        /// </summary>
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) =>
            {
                var s = (ScrollView)b;
                s.RemoveLogicalChild(o as View);
                s.AddLogicalChild(n as View);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty OutlineColorProperty = BindableProperty.Create(nameof(OutlineColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);

        public Frame() { Padding = new Thickness(20); }

        public Color OutlineColor { get => (Color)GetValue(OutlineColorProperty); set => SetValue(OutlineColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
