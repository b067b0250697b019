// Stand-in for Plugin.CurrentActivity: the activity the app runs in, set by MainActivity.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public Activity Activity { get; set; }
        /// <summary>
        /// Only stores this activity.
        /// </summary>
        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}
