/*
 * Opens the system location source settings screen, starting it from the activity the
 * CurrentActivity plugin reports as current.
 */
using Android.Content;
using TalveTia.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(TalveTia.Droid.Implementations.OpenSettings))]
namespace TalveTia.Droid.Implementations
{
    class OpenSettings : IOpenSettings
    {
        /// <summary>
        /// Explicit implementation, so this method is reachable only through an IOpenSettings
        /// reference.
        /// </summary>
        void IOpenSettings.OpenSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }
    }
}
