// Stand-in for Xamarin.Forms: Device (an Android phone: main-thread posting to the UI thread, OpenUri handed
// to the device), OnPlatform, DependencyService with [assembly: Dependency], and [assembly: ExportRenderer].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";

        /// <summary>
        /// This is always Android in this stub, whereas the library reports the platform that is
        /// actually running.
        /// </summary>
        public static string RuntimePlatform => Android;

        public static void BeginInvokeOnMainThread(Action action)
        {
            var ui = UiThread.Current;
            if (ui == null) action();
            else ui.Enqueue(action);
        }

        public static void OpenUri(Uri uri) => DeviceHost.Open("uri: " + uri);

        /// <summary>
        /// These are fixed sizes that ignore targetElementType: 17 for Medium and 14 for every
        /// other size, where the library asks the platform.
        /// </summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType) => size == NamedSize.Medium ? 17 : 14;
    }

    // The XAML loader resolves <OnPlatform> to the running platform's value, so resources never hold one and the
    // app's `as OnPlatform<T>` casts find none.
    public class OnPlatform<T>
    {
        public static implicit operator T(OnPlatform<T> onPlatform) => default(T);
    }

    public static class DependencyService
    {
        private static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();

        public static T Get<T>() where T : class
        {
            lock (s_instances)
            {
                if (s_instances.TryGetValue(typeof(T), out var existing)) return (T)existing;
                var type = AppDomain.CurrentDomain.GetAssemblies()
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
