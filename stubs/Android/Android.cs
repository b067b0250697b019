// Stand-in for Mono.Android (Android.App, Content, OS, Runtime, Provider, Util, Graphics): the activity and its
// context, intents handed to the device, resource ids read off the head's Resource class, log, fonts, colours.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Internals;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnPause() { }
    }

    public class Application : Context
    {
        public static Context Context { get; set; } = new Application();
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources { get; } = new Resources();
        /// <summary>
        /// Any name other than the layout inflater service gives null here, unlike Android, which
        /// returns a system service for each of its known names.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? new LayoutInflater(this) : null;
        /// <summary>
        /// Nothing is launched: the intent's action is only recorded through DeviceHost.Open,
        /// unlike Android, which resolves the intent and starts a matching activity.
        /// </summary>
        public void StartActivity(Intent intent) => DeviceHost.Open("intent: " + intent.Action);
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action) { Action = action; }
        public string Action { get; }
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object { }

    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This is fixed at P (28), unlike Android, which reports the device's own API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

namespace Android.Runtime
{
    // Resource ids: the const ints of the nested classes (Layout, Id ...) of the app's Resource classes.
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }

        internal static IEnumerable<FieldInfo> Fields(string kind) => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic).SelectMany(a =>
            {
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            })
            .Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource")
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static));

        internal static FieldInfo Find(string kind, int id) => Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)
            ?? throw new ArgumentException($"no Resource.{kind} with id {id}");

        internal static int Id(string name) => (int?)Fields("Id").FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? 0;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Debug(string tag, string msg) => DeviceHost.Log($"D/{tag}: {msg}");
        public static void Info(string tag, string msg) => DeviceHost.Log($"I/{tag}: {msg}");
        public static void Error(string tag, string msg) => DeviceHost.Log($"E/{tag}: {msg}");
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// This is fixed at 1 unless set, unlike Android, which reports the screen's density.
        /// </summary>
        public float Density { get; set; } = 1f;
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal, Bold }

    public class Typeface : Java.Lang.Object
    {
        // The head ships no font assets.
        public static Typeface CreateFromAsset(AssetManager mgr, string path) =>
            throw new Java.Lang.RuntimeException("Font asset not found " + path);

        /// <summary>
        /// Both the family name and the style are ignored, so Style stays Normal, unlike Android,
        /// which returns a typeface of that family and style.
        /// </summary>
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface();

        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface { Style = style };

        public TypefaceStyle Style { get; private set; }
    }

    public class Paint : Java.Lang.Object
    {
        public Typeface Typeface { get; private set; }

        public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;
    }

    public record struct Color(byte R, byte G, byte B, byte A);

    public class Point : Java.Lang.Object
    {
        public int X;
        public int Y;
    }
}
