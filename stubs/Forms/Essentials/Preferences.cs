// Stand-in for Xamarin.Essentials: Preferences, kept in a JSON file under FileSystem.AppDataDirectory (read again
// when the device switches that folder), and FileSystem (the device's folders).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => DeviceHost.DataDirectory;

        public static string CacheDirectory => DeviceHost.CacheDirectory;
    }

    public static class Preferences
    {
        private static readonly object Lock = new object();
        private static string _file;
        private static Dictionary<string, string> _values;

        // Runs the action on the values of the current data folder; saves them when asked.
        private static T Use<T>(System.Func<Dictionary<string, string>, T> action, bool save = false)
        {
            lock (Lock)
            {
                var file = Path.Combine(FileSystem.AppDataDirectory, "preferences.json");
                if (file != _file)
                {
                    _file = file;
                    _values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                }
                var result = action(_values);
                if (save) File.WriteAllText(file, JsonSerializer.Serialize(_values));
                return result;
            }
        }

        private static void Put(string key, string value) => Use(v => v[key] = value, true);

        private static string Find(string key) => Use(v => v.TryGetValue(key, out var s) ? s : null);

        public static bool ContainsKey(string key) => Use(v => v.ContainsKey(key));

        public static void Remove(string key) => Use(v => v.Remove(key), true);

        /// <summary>
        /// A null value is stored as null here; the real Preferences removes the key instead.
        /// </summary>
        public static void Set(string key, string value) => Put(key, value);

        public static void Set(string key, bool value) => Put(key, value.ToString());

        public static void Set(string key, double value) => Put(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static string Get(string key, string defaultValue) => Find(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Find(key), out var b) ? b : defaultValue;

        public static double Get(string key, double defaultValue) =>
            double.TryParse(Find(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : defaultValue;
    }
}
