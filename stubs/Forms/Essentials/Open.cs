// Stand-in for Xamarin.Essentials: Share, Launcher, Email, PhoneDialer and Map hand what they would open to the
// device (DeviceHost.Open), which prints it.
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            DeviceHost.Open("share: " + request.Title + " (" + request.File?.FullPath + ")");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// Always reports success here; the real TryOpenAsync returns false when no app can open
        /// the URI.
        /// </summary>
        public static Task<bool> TryOpenAsync(string uri)
        {
            DeviceHost.Open("uri: " + uri);
            return Task.FromResult(true);
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            DeviceHost.Open("email: " + string.Join(", ", message.To ?? new List<string>()) + " subject: " + message.Subject);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// Any number, even null, is passed on here; the real PhoneDialer throws on a null or empty
        /// number.
        /// </summary>
        public static void Open(string number) => DeviceHost.Open("dial: " + number);
    }

    public enum NavigationMode { None, Default, Bicycling, Driving, Transit, Walking }

    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options) => OpenAsync(location.Latitude, location.Longitude, options);

        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            DeviceHost.Open(string.Format(CultureInfo.InvariantCulture, "map: {0}, {1} {2}{3}", latitude, longitude, options?.Name,
                options?.NavigationMode > NavigationMode.None ? " (" + options.NavigationMode + ")" : ""));
            return Task.CompletedTask;
        }
    }
}
