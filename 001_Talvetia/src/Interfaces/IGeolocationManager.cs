/*
 * Location service: a current location with a change event, permission checks and requests, a
 * location lookup and save, reverse geocoding to a placemark, and a distance to given coordinates.
 */
using System;
using System.Threading.Tasks;
using TalveTia.Utils;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace TalveTia.Interfaces
{
    public interface IGeolocationManager
    {
        Location CurrentLocation { get; set; }
        event Action<Location> CurrentLocationChanged;
        Task<Xamarin.Essentials.Placemark> GetPlacemark(double latitude, double longitude);
        Task<bool> RequestPermission();
        Task<bool> HasPermission();
        Task FindLocationAsync();
        void SaveLocation();
        double GetDistance(double latitude, double longitude);
    }
}
