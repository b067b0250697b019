/*
 * Forwards the shared ILogService calls to Android's Log with the same tag and message. It is
 * registered through the Dependency attribute so shared code can resolve it with
 * DependencyService.
 */
using Android.Util;
using TalveTia.Droid.Implementations;
using TalveTia.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(LogService))]
namespace TalveTia.Droid.Implementations
{
    public class LogService : ILogService
    {
        public void Debug(string tag, string msg)
        {
            Log.Debug(tag, msg);
        }

        public void Error(string tag, string msg)
        {
            Log.Error(tag, msg);
        }

        public void Info(string tag, string msg)
        {
            Log.Info(tag, msg);
        }
    }
}
