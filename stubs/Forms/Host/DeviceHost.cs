// Stand-in for the phone itself, as the stand-in libraries see it: where they hand what a real phone would
// open (share sheet, dialer, browser, maps, intents), ask the user (alerts), read the GPS and keep files.
// The device program (stubs/Device) and the tests set these hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    public static class DeviceHost
    {
        private static string _dataDirectory;

        /// <summary>Folder of the app's private files (Preferences, FileSystem.AppDataDirectory).</summary>
        public static string DataDirectory
        {
            get
            {
                if (_dataDirectory == null)
                {
                    DataDirectory = Path.Combine(Path.GetTempPath(), "talvetia-device");
                }
                return _dataDirectory;
            }
            set
            {
                _dataDirectory = value;
                Directory.CreateDirectory(value);
            }
        }

        /// <summary>Folder of the app's cache files (FileSystem.CacheDirectory).</summary>
        public static string CacheDirectory
        {
            get
            {
                var cache = Path.Combine(DataDirectory, "cache");
                Directory.CreateDirectory(cache);
                return cache;
            }
        }

        /// <summary>What the phone would open or start (a URI, a dial, a share, an intent): one line each.</summary>
        public static readonly List<string> Opened = new List<string>();

        public static event Action<string> OpenRequested;

        public static void Open(string what)
        {
            lock (Opened)
            {
                Opened.Add(what);
            }
            OpenRequested?.Invoke(what);
        }

        /// <summary>The GPS fix (latitude, longitude); null while the GPS is off.</summary>
        public static (double Latitude, double Longitude)? Gps { get; set; }

        /// <summary>Answers an alert: title, message, buttons (in order); returns the tapped button's text.</summary>
        public static Func<string, string, string[], Task<string>> Alert { get; set; }

        public static Task<string> ShowAlert(string title, string message, params string[] buttons)
        {
            if (Alert != null)
            {
                return Alert(title, message, buttons);
            }
            // With no Alert hook set, the last button is answered at once, where a real alert
            // waits for the user's tap.
            return Task.FromResult(buttons.Length > 0 ? buttons[buttons.Length - 1] : null);
        }

        public static Action<string> LogWriter { get; set; }

        public static void Log(string line) => LogWriter?.Invoke(line);
    }
}
