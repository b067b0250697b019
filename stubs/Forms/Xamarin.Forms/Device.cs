// Stand-in for Xamarin.Forms: Device (an Android phone: main-thread posting to the UI thread, timers, OpenUri handed
// to the device), OnPlatform, DependencyService with [assembly: Dependency], and [assembly: ExportRenderer].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom => TargetIdiom.Phone;

        public static void BeginInvokeOnMainThread(Action action)
        {
            var ui = UiThread.Current;
            if (ui == null) action();
            else ui.Enqueue(action);
        }

        // Runs callback on the UI thread every interval while it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback()) timer.Dispose();
                else timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public static void OpenUri(Uri uri) => DeviceHost.Open("uri: " + uri);

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }
    }

    public sealed class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            value?.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
    }

    public class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        private T _default;
        private bool _hasDefault;

        public T Default { get => _default; set { _default = value; _hasDefault = true; } }
        public IList<On> Platforms { get; } = new List<On>();

        // The value for the running platform (Android), else Default.
        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            if (onPlatform == null) return default(T);
            foreach (var on in onPlatform.Platforms)
            {
                if (on.Platform == null || !on.Platform.Contains(Device.RuntimePlatform)) continue;
                var v = on.Value;
                if (Convertor.TryConvert(ref v, typeof(T))) return (T)v;
            }
            return onPlatform._hasDefault ? onPlatform._default : default(T);
        }
    }

    public static class DependencyService
    {
        private static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();
        private static readonly List<Type> s_registered = new List<Type>();

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (s_registered) s_registered.Add(typeof(TImpl));
        }

        public static T Get<T>() where T : class
        {
            lock (s_registered)
            {
                if (s_instances.TryGetValue(typeof(T), out var existing)) return (T)existing;
                var type = s_registered.FirstOrDefault(t => typeof(T).IsAssignableFrom(t)) ?? AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetCustomAttributes<DependencyAttribute>(); } catch { return Enumerable.Empty<DependencyAttribute>(); } })
                    .Select(a => a.Implementor).FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (type == null) return null;
                var instance = (T)Activator.CreateInstance(type, true);
                s_instances[typeof(T)] = instance;
                return instance;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { ElementType = handler; RendererType = target; }
        public Type ElementType { get; }
        public Type RendererType { get; }
    }
}
