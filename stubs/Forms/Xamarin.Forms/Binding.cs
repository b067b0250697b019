// Stand-in for Xamarin.Forms: bindings (dotted paths that follow INotifyPropertyChanged at each step, ".", converters,
// StringFormat, OneWay/TwoWay, Source incl. elements and RelativeSource TemplatedParent/Self).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum RelativeBindingSourceMode { TemplatedParent, Self }

    public sealed class RelativeBindingSource
    {
        public RelativeBindingSource(RelativeBindingSourceMode mode) { Mode = mode; }

        public RelativeBindingSourceMode Mode { get; }
        public static RelativeBindingSource Self { get; } = new RelativeBindingSource(RelativeBindingSourceMode.Self);
        public static RelativeBindingSource TemplatedParent { get; } = new RelativeBindingSource(RelativeBindingSourceMode.TemplatedParent);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }

        internal BindableObject Target;
        internal BindableProperty Property;
        internal virtual bool IsRelative => false;
        internal BindingMode ActualMode(BindableProperty p) => Mode == BindingMode.Default ? p.DefaultBindingMode : Mode;
        internal abstract BindingBase CloneFor(BindableObject target, BindableProperty property);
        internal abstract void Apply(object context);
        internal abstract void Unapply();
        internal abstract void PushToSource(object value);
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        private readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        private object _context;
        private bool _applied, _applying;
        private object _leaf;
        private PropertyInfo _leafProperty;

        internal override bool IsRelative => Source is RelativeBindingSource;

        internal override BindingBase CloneFor(BindableObject target, BindableProperty property) => new Binding(Path, Mode, Converter,
            ConverterParameter, StringFormat, Source) { Target = target, Property = property };

        private object ResolveSource(object context)
        {
            if (!(Source is RelativeBindingSource rel)) return Source ?? context;
            if (rel.Mode == RelativeBindingSourceMode.Self) return Target;
            for (var e = Target as Element; e != null; e = e.Parent)
                if (e.TemplatedParent != null) return e.TemplatedParent;
            return null;
        }

        internal override void Apply(object context)
        {
            _context = context;
            _applied = true;
            Evaluate();
        }

        internal override void Unapply()
        {
            _applied = false;
            Unsubscribe();
        }

        private void Unsubscribe()
        {
            lock (_subscriptions)
            {
                foreach (var (o, h) in _subscriptions) o.PropertyChanged -= h;
                _subscriptions.Clear();
            }
        }

        private void Evaluate()
        {
            Unsubscribe();
            _leaf = null;
            _leafProperty = null;
            if (!_applied || Target == null) return;
            var current = ResolveSource(_context);
            if (current == null) return;
            var parts = string.IsNullOrWhiteSpace(Path) || Path.Trim() == SelfPath ? new string[0] : Path.Trim().Split('.');
            bool resolved = true;
            for (int i = 0; i < parts.Length; i++)
            {
                var name = parts[i].Trim();
                if (name.Length == 0) continue;
                if (current is INotifyPropertyChanged npc)
                {
                    // Each step is watched for changes whatever the mode, so the target is set
                    // from the source even for OneTime and OneWayToSource; in Xamarin.Forms
                    // OneTime takes no later source changes and OneWayToSource never sets the
                    // target.
                    PropertyChangedEventHandler h = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Evaluate();
                    };
                    npc.PropertyChanged += h;
                    lock (_subscriptions) _subscriptions.Add((npc, h));
                }
                var prop = FindProperty(current.GetType(), name);
                // An indexer step such as Items[0] finds no property and counts as unresolved
                // here, which sets the target to its default value, whereas Xamarin.Forms binding
                // paths accept indexers.
                if (prop == null || prop.GetIndexParameters().Length > 0) { resolved = false; break; }
                if (i == parts.Length - 1)
                {
                    _leaf = current;
                    _leafProperty = prop;
                }
                try { current = prop.GetValue(current); }
                catch (Exception) { resolved = false; break; }
                if (current == null && i < parts.Length - 1) { resolved = false; break; }
            }
            var value = resolved ? ToTarget(current) : Property.DefaultValue;
            _applying = true;
            try { Target.SetValueCore(Property, value, BindableObject.Origin.Binding); }
            finally { _applying = false; }
        }

        private object ToTarget(object value)
        {
            if (Converter != null) value = Converter.Convert(value, Property.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture);
            if (value != null && !string.IsNullOrWhiteSpace(StringFormat)) value = string.Format(StringFormat, value);
            return value;
        }

        internal override void PushToSource(object value)
        {
            // Only TwoWay writes back in this stub; Xamarin.Forms also writes the target's value
            // back to the source for OneWayToSource.
            if (_applying || ActualMode(Property) != BindingMode.TwoWay) return;
            if (_leaf == null || _leafProperty == null || !_leafProperty.CanWrite) return;
            if (Converter != null) value = Converter.ConvertBack(value, _leafProperty.PropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            if (!Convertor.TryConvert(ref value, _leafProperty.PropertyType)) return;
            _applying = true;
            try { _leafProperty.SetValue(_leaf, value); }
            catch (Exception) { }
            finally { _applying = false; }
        }

        // The most derived public property of that name ("new" properties hide the base ones).
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null) return p;
            }
            foreach (var i in type.GetInterfaces())
            {
                var p = i.GetProperty(name);
                if (p != null) return p;
            }
            return null;
        }
    }
}
