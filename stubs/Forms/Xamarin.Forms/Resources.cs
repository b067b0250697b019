// Stand-in for Xamarin.Forms: ResourceDictionary (merged dictionaries, Source= found through [assembly: XamlResourceId]),
// Style and Setter (explicit, implicit and BasedOn styles).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        private static readonly Dictionary<Type, ResourceDictionary> s_instances = new Dictionary<Type, ResourceDictionary>();
        private readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        private ResourceDictionary _mergedInstance;

        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new ObservableCollection<ResourceDictionary>();

        public Uri Source { get; set; }

        // Finds the compiled dictionary whose XamlResourceId path is `value` (relative to resourcePath) and merges it.
        public void SetAndLoadSource(Uri value, string resourcePath, Assembly assembly, System.Xml.IXmlLineInfo lineInfo)
        {
            Source = value;
            var ids = assembly.GetCustomAttributes<XamlResourceIdAttribute>().Where(a => a.Path != null && typeof(ResourceDictionary).IsAssignableFrom(a.Type)).ToList();
            var uri = Normalize(value.OriginalString);
            var rp = Normalize(resourcePath ?? "");
            var dir = rp.Contains('/') ? rp.Substring(0, rp.LastIndexOf('/') + 1) : "";
            var candidates = new[] { rp, Normalize(dir + uri), uri, Normalize(value.OriginalString.TrimStart('.', '/', '\\')) };
            XamlResourceIdAttribute match = null;
            foreach (var c in candidates.Where(c => c.Length > 0))
            {
                match = ids.FirstOrDefault(a => string.Equals(Normalize(a.Path), c, StringComparison.OrdinalIgnoreCase))
                    ?? ids.FirstOrDefault(a => c.EndsWith("/" + Normalize(a.Path), StringComparison.OrdinalIgnoreCase)
                        || Normalize(a.Path).EndsWith("/" + c, StringComparison.OrdinalIgnoreCase));
                if (match != null) break;
            }
            if (match == null) throw new InvalidOperationException($"No XamlResourceId for ResourceDictionary Source {value} ({resourcePath})");
            lock (s_instances)
            {
                if (!s_instances.TryGetValue(match.Type, out var rd))
                    s_instances[match.Type] = rd = (ResourceDictionary)Activator.CreateInstance(match.Type);
                _mergedInstance = rd;
            }
        }

        private static string Normalize(string path)
        {
            var parts = new List<string>();
            foreach (var p in path.Replace('\\', '/').Split('/'))
            {
                if (p == "" || p == ".") continue;
                if (p == "..") { if (parts.Count > 0) parts.RemoveAt(parts.Count - 1); }
                else parts.Add(p);
            }
            return string.Join("/", parts);
        }

        public void Add(string key, object value)
        {
            lock (_inner)
            {
                if (_inner.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
                _inner.Add(key, value);
            }
        }

        public void Add(Style implicitStyle) => Add(implicitStyle.TargetType.FullName, implicitStyle);

        public void Add(ResourceDictionary mergeResourceDictionary) => MergedDictionaries.Add(mergeResourceDictionary);

        public bool Remove(string key) { lock (_inner) return _inner.Remove(key); }

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public bool TryGetValue(string key, out object value)
        {
            lock (_inner) if (_inner.TryGetValue(key, out value)) return true;
            if (_mergedInstance != null && _mergedInstance.TryGetValue(key, out value)) return true;
            foreach (var rd in MergedDictionaries.Reverse())
                if (rd.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set { lock (_inner) _inner[key] = value; }
        }

        public int Count => _inner.Count;
        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public bool IsReadOnly => false;
        public void Clear() => _inner.Clear();
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }

        public Type TargetType { get; }
        /// <summary>
        /// No compatibility check between the two target types in this stub; Xamarin.Forms throws
        /// ArgumentException when BasedOn targets a type that is not compatible with TargetType.
        /// </summary>
        public Style BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        private IEnumerable<Setter> AllSetters => (BasedOn?.AllSetters ?? Enumerable.Empty<Setter>()).Concat(Setters);

        internal void Apply(BindableObject target)
        {
            foreach (var s in AllSetters)
            {
                if (s.Property == null) continue;
                if (s.Value is BindingBase b) target.SetBinding(s.Property, b);
                else target.SetValueCore(s.Property, s.Value, BindableObject.Origin.Style);
            }
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var s in AllSetters.Where(s => s.Property != null)) target.ClearStyleValue(s.Property);
        }
    }
}
