// Stand-in for Xamarin.Forms: the element tree (Element, VisualElement, View), name scopes, resource lookup through
// the parents and the Application, implicit and explicit styles, and BindingContext inheritance down the tree.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element; }
        public Element Element { get; }
    }

    public abstract class Element : BindableObject
    {
        private Element _parent;
        private Element[] _logical = new Element[0];
        private string _styleId;

        public string StyleId
        {
            get => _styleId;
            // Raises PropertyChanged even when the value is unchanged, while Xamarin.Forms returns
            // early for an equal value.
            set { _styleId = value; OnPropertyChanged(); }
        }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                _parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                OnParentSet();
                ApplyBindings(true);
                OnPropertyChanged();
            }
        }

        // The element whose ControlTemplate made this element (set on the root of the template's content).
        public Element TemplatedParent { get; internal set; }

        public event EventHandler<ElementEventArgs> ChildAdded;

        // Every child that is shown (the device walks this to print the screen).
        public virtual IReadOnlyList<Element> LogicalChildren => _logical;

        protected virtual void OnParentSet() { }

        internal void AddLogicalChild(Element child, int index = -1)
        {
            if (child == null) return;
            lock (this)
            {
                var list = _logical.ToList();
                list.Insert(index < 0 || index > list.Count ? list.Count : index, child);
                _logical = list.ToArray();
            }
            child.Parent = this;
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null) return;
            lock (this) _logical = _logical.Where(c => c != child).ToArray();
            if (child.Parent == this) child.Parent = null;
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildrenAll) SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        // All children that inherit the BindingContext (including ones not shown now).
        internal virtual IEnumerable<Element> LogicalChildrenAll => _logical;

        // A discarded subtree (old list cells, replaced template content) stops listening to its sources.
        internal void Discard()
        {
            UnapplyBindings();
            foreach (var c in LogicalChildrenAll) c.Discard();
        }
    }

    [TypeConverter(typeof(VisualTypeConverter))]
    public interface IVisual { }

    [TypeConverter(typeof(VisualTypeConverter))]
    public sealed class VisualMarker : IVisual
    {
        public static IVisual Default { get; } = new VisualMarker();
        public static IVisual Material { get; } = new VisualMarker();
    }

    public sealed class VisualTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            string.Equals(value, "Material", StringComparison.OrdinalIgnoreCase) ? VisualMarker.Material : VisualMarker.Default;
    }

    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; set; }
    }

    public class VisualElement : NavigableElement, IResourcesProvider, IAnimatable
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).StyleChanged((Style)o, (Style)n));
        public static readonly BindableProperty VisualProperty = BindableProperty.Create(nameof(Visual), typeof(IVisual), typeof(VisualElement), VisualMarker.Default);
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(VisualElement), -1d);

        private ResourceDictionary _resources;
        private Style _implicitStyle;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public IVisual Visual { get => (IVisual)GetValue(VisualProperty); set => SetValue(VisualProperty, value); }

        // No layout pass: a view gets its size request (or the parent's width, else the screen's, 360) when it joins a page.
        internal virtual (double Width, double Height) SizeRequest => (WidthRequest, HeightRequest);
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        /// <summary>
        /// X and Y are always 0 here, while Xamarin.Forms builds Bounds from the X and Y given by
        /// the last layout.
        /// </summary>
        public Rectangle Bounds => new Rectangle(0, 0, Width, Height);

        public event EventHandler Focused;

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set { _resources = value; OnPropertyChanged(); }
        }

        public bool IsResourcesCreated => _resources != null;

        private ObservableCollection<Behavior> _behaviors;

        public IList<Behavior> Behaviors
        {
            get
            {
                if (_behaviors != null) return _behaviors;
                _behaviors = new ObservableCollection<Behavior>();
                _behaviors.CollectionChanged += (s, e) =>
                {
                    foreach (IAttachedObject b in e.OldItems ?? new Behavior[0]) b.DetachFrom(this);
                    foreach (IAttachedObject b in e.NewItems ?? new Behavior[0]) b.AttachTo(this);
                };
                return _behaviors;
            }
        }

        private ObservableCollection<TriggerBase> _triggers;

        public IList<TriggerBase> Triggers
        {
            get
            {
                if (_triggers != null) return _triggers;
                _triggers = new ObservableCollection<TriggerBase>();
                // Only added triggers get attached and none is detached on removal, while
                // Xamarin.Forms detaches triggers taken out of the collection.
                _triggers.CollectionChanged += (s, e) => { foreach (TriggerBase t in e.NewItems ?? new TriggerBase[0]) t.AttachTo(this); };
                return _triggers;
            }
        }

        // The user focuses the view (a tap into an entry).
        public bool Focus()
        {
            Focused?.Invoke(this, EventArgs.Empty);
            return true;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null) return;
            // The implicit style is looked up only under the element's own type's full name, while
            // Xamarin.Forms also applies base-type styles that have ApplyToDerivedTypes set.
            if (!IsSet(StyleProperty))
            {
                ResourcesExtensions.TryGetResource(this, GetType().FullName, out var found);
                var style = found as Style;
                if (style != _implicitStyle)
                {
                    _implicitStyle?.Unapply(this);
                    _implicitStyle = style;
                    style?.Apply(this);
                }
            }
            if (Width < 0 && (this is View || this is Page))
            {
                var w = SizeRequest.Width >= 0 ? SizeRequest.Width : (Parent as VisualElement)?.Width >= 0 ? ((VisualElement)Parent).Width : 360;
                SetValueCore(WidthProperty, w, Origin.Style);
                if (SizeRequest.Height >= 0) SetValueCore(HeightProperty, SizeRequest.Height, Origin.Style);
            }
        }

        private void StyleChanged(Style old, Style style)
        {
            old?.Unapply(this);
            if (_implicitStyle != null && style != null) { _implicitStyle.Unapply(this); _implicitStyle = null; }
            style?.Apply(this);
        }
    }

    public class NavigableElement : Element
    {
        public INavigation Navigation => new NavigationProxy(this);
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        private readonly ObservableCollection<IGestureRecognizer> _gestures = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            _gestures.CollectionChanged += (s, e) =>
            {
                foreach (var g in (e.NewItems?.OfType<Element>() ?? Enumerable.Empty<Element>())) g.Parent = this;
            };
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures;

        internal override IEnumerable<Element> LogicalChildrenAll => base.LogicalChildrenAll.Concat(_gestures.OfType<Element>());
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name) => _names.TryGetValue(name, out var o) ? o : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            _names[name] = scopedElement;
        }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }

    public static class ResourcesExtensions
    {
        // A key is looked up in the element's resources, then its parents', then the Application's.
        public static bool TryGetResource(this Element element, string key, out object value)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is IResourcesProvider rp && rp.IsResourcesCreated && rp.Resources.TryGetValue(key, out value)) return true;
                if (e is Application) { value = null; return false; }
            }
            var app = Application.Current;
            if (app != null && app.IsResourcesCreated && app.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }
    }
}

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null) return (T)scope.FindByName(name);
            }
            return default(T);
        }
    }
}
