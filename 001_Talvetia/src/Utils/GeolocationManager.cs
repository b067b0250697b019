/*
 * Tracks the device location at city level: it reads coordinates, reverse-geocodes them, keeps the
 * result in Preferences and measures distances from it. The constructor restores a saved location
 * only when both coordinate keys exist, and SaveLocation writes it back. Each assignment through
 * CurrentLocation raises CurrentLocationChanged, including null when a lookup fails, so listeners
 * must handle null. Permission checks and requests go through the Permissions plugin and are
 * separate from FindLocationAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TalveTia.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;

namespace TalveTia.Utils
{
    public class GeolocationManager : IGeolocationManager
    {
        private const string C_LATITUDE_KEY = "latitude";
        private const string C_LONGITUDE_KEY = "longitude";
        private const string C_CITY = "city";
        private const string C_PROVINCE = "province";
        private const string C_REGION = "region";
        
        private Location _currentLocation;

        public GeolocationManager()
        {
            // Sets the field directly, so restoring at construction raises no change event;
            // missing text keys leave those fields null.
            if (Preferences.ContainsKey(C_LATITUDE_KEY) && Preferences.ContainsKey(C_LONGITUDE_KEY))
                _currentLocation = new Location
                {
                    Latitude = Preferences.Get(C_LATITUDE_KEY, 0d),
                    Longitude = Preferences.Get(C_LONGITUDE_KEY, 0d),
                    City = Preferences.Get(C_CITY, null),
                    Province = Preferences.Get(C_PROVINCE, null),
                    Region = Preferences.Get(C_REGION, null)
                };
        }

        public event Action<Location> CurrentLocationChanged;

        public Location CurrentLocation
        {
            get => _currentLocation;
            // Raises the event on every assignment, even when the value is unchanged.
            set
            {
                _currentLocation = value;
                CurrentLocationChanged?.Invoke(_currentLocation);
            }
        }

        public async Task<Placemark> GetPlacemark(double latitude, double longitude)
        {
            try
            {
                // Takes the first placemark; geocoding errors or no result give null.
                return (await Geocoding.GetPlacemarksAsync(latitude, longitude))?.FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }

        public async Task<bool> RequestPermission()
        {
            var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
            // Reads the status for Location from the dictionary of requested permissions.
            return results[Permission.Location] == PermissionStatus.Granted;
        }

        public async Task<bool> HasPermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Store to preferences the latest location known.
        /// </summary>
        public void SaveLocation()
        {
            // Nothing is stored when no location is known, so earlier saved values stay.
            if (CurrentLocation == null) return;
            Preferences.Set(C_LATITUDE_KEY, CurrentLocation.Latitude);
            Preferences.Set(C_LONGITUDE_KEY, CurrentLocation.Longitude);
            Preferences.Set(C_CITY, CurrentLocation.City);
            Preferences.Set(C_PROVINCE, CurrentLocation.Province);
            Preferences.Set(C_REGION, CurrentLocation.Region);
        }

        public async Task FindLocationAsync()
        {
            try
            {
                // Low accuracy is enough because only the city-level placemark is kept.
                var request = new GeolocationRequest(GeolocationAccuracy.Low);
                var location = await Geolocation.GetLocationAsync(request);
                if (location == null)
                {
                    CurrentLocation = null;
                    return;
                }

                var placemark = await GetPlacemark(location.Latitude, location.Longitude);
                // A null placemark throws here and reaches the catch, which also clears the
                // location.
                if (string.IsNullOrWhiteSpace(placemark.Locality)) {
                    CurrentLocation = null;
                }
                else
                {
                    CurrentLocation = new Location
                    {
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        City = placemark.Locality,
                        Province = placemark.SubAdminArea,
                        Region = placemark.AdminArea
                    };
                }
            }
            catch
            {
                // Any failure, such as denied permission or disabled location services, clears the
                // location and notifies listeners.
                CurrentLocation = null;
            }
        }

        /// <summary>
        /// Calculate distance in kilometer from choosen position and current location.
        /// </summary>
        /// <returns>Returns the distance if current location is available, otherwise it returns not a number.</returns>
        public double GetDistance(double latitude, double longitude)
        {
            // Callers detect "no location" with double.IsNaN.
            if (CurrentLocation == null) return double.NaN;
            // The fully qualified name is needed because this namespace defines its own Location
            // class.
            var location = new global::Xamarin.Essentials.Location(CurrentLocation.Latitude, CurrentLocation.Longitude);
            var target = new global::Xamarin.Essentials.Location(latitude, longitude);
            
            return global::Xamarin.Essentials.Location.CalculateDistance(location, target, DistanceUnits.Kilometers);
        }
    }
}
