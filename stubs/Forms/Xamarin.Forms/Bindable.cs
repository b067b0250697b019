// Stand-in for Xamarin.Forms: BindableObject, BindableProperty (defaults, callbacks, validation, attached properties)
// and value conversion between a binding's source and its target.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    /// <summary>
    /// Has only three modes; Xamarin.Forms also defines OneWayToSource and OneTime.
    /// </summary>
    public enum BindingMode { Default, TwoWay, OneWay }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }
        /// <summary>
        /// Always false here, while in Xamarin.Forms a property made with CreateReadOnly reports
        /// true.
        /// </summary>
        public bool IsReadOnly => false;
        internal ValidateValueDelegate ValidateValue;
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        /// <summary>
        /// Accepts any default value without checking it, while Xamarin.Forms throws an
        /// ArgumentException when a non-null default isn't of the return type; it also has no
        /// coerceValue or propertyChanging arguments.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName, ReturnType = returnType, DeclaringType = declaringType, DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                ValidateValue = validateValue, PropertyChanged = propertyChanged, DefaultValueCreator = defaultValueCreator
            };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, defaultValueCreator);

        // Converts a value to this property's type (implicit operators, [TypeConverter] from strings, IConvertible).
        internal bool TryConvert(ref object value) => Convertor.TryConvert(ref value, ReturnType);

        public override string ToString() => DeclaringType?.Name + "." + PropertyName;
    }

    internal static class Convertor
    {
        public static bool TryConvert(ref object value, Type type)
        {
            if (type == null || type == typeof(object)) return true;
            if (value == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (type.IsInstanceOfType(value)) return true;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(value)) return true;
            try
            {
                if (value is string s)
                {
                    var conv = t.GetCustomAttribute<TypeConverterAttribute>();
                    if (conv != null)
                    {
                        value = ((TypeConverter)Activator.CreateInstance(Type.GetType(conv.ConverterTypeName, true))).ConvertFromInvariantString(s);
                        return true;
                    }
                    if (t.IsEnum) { value = Enum.Parse(t, s, true); return true; }
                }
                var op = FindImplicit(t, value.GetType(), t) ?? FindImplicit(value.GetType(), value.GetType(), t);
                if (op != null) { value = op.Invoke(null, new[] { value }); return true; }
                if (t == typeof(string)) { value = value.ToString(); return true; }
                if (t.IsEnum) { value = Enum.ToObject(t, value); return true; }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                {
                    value = System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        static MethodInfo FindImplicit(Type on, Type from, Type to) =>
            on.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => (m.Name == "op_Implicit" || m.Name == "op_Explicit")
                && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
    }

    /// <summary>
    /// Unlike Xamarin.Forms' BindableObject, it has no ClearValue, RemoveBinding or
    /// PropertyChanging event.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextSet());

        private sealed class Slot
        {
            public object Value;
            public bool IsSet;
            public bool FromStyle;
            public BindingBase Binding;
            public object Created;
            public bool HasCreated;
        }

        private readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        private object _inheritedContext;
        private bool _contextInherited;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => IsSet(BindingContextProperty) ? GetValue(BindingContextProperty) : _inheritedContext;
            set => SetValue(BindingContextProperty, value);
        }

        private Slot GetSlot(BindableProperty p, bool create)
        {
            lock (_slots)
            {
                if (!_slots.TryGetValue(p, out var slot) && create) _slots[p] = slot = new Slot();
                return slot;
            }
        }

        public object GetValue(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot != null && slot.IsSet) return slot.Value;
            if (property.DefaultValueCreator == null) return property.DefaultValue;
            slot = GetSlot(property, true);
            if (!slot.HasCreated)
            {
                slot.Created = property.DefaultValueCreator(this);
                slot.HasCreated = true;
            }
            return slot.Created;
        }

        public bool IsSet(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            return slot != null && slot.IsSet;
        }

        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, Origin.Local);

        internal void ClearStyleValue(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot == null || !slot.IsSet || !slot.FromStyle) return;
            var old = slot.Value;
            slot.IsSet = false;
            slot.Value = null;
            Changed(property, old, GetValue(property));
        }

        internal enum Origin { Local, Binding, Style }

        internal void SetValueCore(BindableProperty property, object value, Origin origin)
        {
            if (!property.TryConvert(ref value))
            {
                if (origin == Origin.Binding) return;
                // A value that can't be converted throws here when set locally, while
                // Xamarin.Forms logs a warning and leaves the property as it was.
                throw new ArgumentException($"Value of type {value?.GetType()} can't be set on {property}");
            }
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
            {
                if (origin == Origin.Binding) return;
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            }
            var slot = GetSlot(property, true);
            if (origin == Origin.Style && slot.IsSet && !slot.FromStyle) return;
            var binding = slot.Binding;
            if (origin == Origin.Local && binding != null && binding.ActualMode(property) == BindingMode.OneWay)
            {
                binding.Unapply();
                slot.Binding = binding = null;
            }
            var old = slot.IsSet ? slot.Value : GetValue(property);
            var same = slot.IsSet && Equals(old, value);
            slot.FromStyle = origin == Origin.Style;
            if (same) return;
            slot.Value = value;
            slot.IsSet = true;
            Changed(property, old, value);
            if (origin != Origin.Binding && binding != null) binding.PushToSource(value);
        }

        private void Changed(BindableProperty property, object old, object value)
        {
            if (property == BindingContextProperty) _contextInherited = false;
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            var slot = GetSlot(targetProperty, true);
            slot.Binding?.Unapply();
            slot.Binding = binding = binding.CloneFor(this, targetProperty);
            binding.Apply(targetProperty == BindingContextProperty ? _inheritedContext : BindingContext);
        }

        private void BindingContextSet()
        {
            ApplyBindings(false);
            OnBindingContextChanged();
        }

        // Re-applies the bindings (all, or only those whose source is relative to the tree).
        internal void ApplyBindings(bool relativeOnly)
        {
            List<KeyValuePair<BindableProperty, Slot>> all;
            lock (_slots) all = _slots.Where(s => s.Value.Binding != null).ToList();
            var context = BindingContext;
            foreach (var s in all)
            {
                if (s.Key == BindingContextProperty && !relativeOnly) continue;
                if (relativeOnly && !s.Value.Binding.IsRelative) continue;
                s.Value.Binding.Apply(s.Key == BindingContextProperty ? _inheritedContext : context);
            }
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null) return;
            var slot = bindable.GetSlot(BindingContextProperty, false);
            if (slot?.Binding != null)
            {
                bindable._inheritedContext = value;
                slot.Binding.Apply(value);
                return;
            }
            if (slot != null && slot.IsSet) return;
            if (bindable._contextInherited && ReferenceEquals(bindable._inheritedContext, value)) return;
            bindable._inheritedContext = value;
            bindable._contextInherited = true;
            bindable.OnPropertyChanged(nameof(BindingContext));
            bindable.BindingContextSet();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void UnapplyBindings()
        {
            lock (_slots) foreach (var s in _slots.Values) s.Binding?.Unapply();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null) =>
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
