// Stand-in for Plugin.GoogleAnalytics (silent, never throws) and Plugin.Permissions (a permission is granted once
// requested - the user allows - and stays granted: kept in a file in the device's data folder).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.GoogleAnalytics.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms.Internals;

namespace Plugin.GoogleAnalytics.Abstractions
{
    public interface ITracker
    {
        void SendView(string viewName);

        void SendEvent(string category, string action, string label = null, long value = 0);
    }
}

namespace Plugin.GoogleAnalytics
{
    public class GoogleAnalytics
    {
        public static GoogleAnalytics Current { get; } = new GoogleAnalytics();

        public ITracker Tracker { get; } = new SilentTracker();

        /// <summary>
        /// Both calls do nothing in this stub, whereas the real tracker sends the view or event to
        /// Google Analytics.
        /// </summary>
        private sealed class SilentTracker : ITracker
        {
            public void SendView(string viewName) { }

            public void SendEvent(string category, string action, string label = null, long value = 0) { }
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Location }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();

        private static string GrantedFile => Path.Combine(DeviceHost.DataDirectory, "permissions.txt");

        private static bool IsGranted(Permission permission) => File.Exists(GrantedFile) && File.ReadAllLines(GrantedFile).Contains(permission.ToString());

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(IsGranted(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            foreach (var p in permissions.Where(p => !IsGranted(p))) File.AppendAllLines(GrantedFile, new[] { p.ToString() });
            return Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
        }
    }
}
