/*
 * Android launcher activity that sets up the current-activity plugin and Forms, stores the screen
 * density for UXForms, then starts the shared App with the Android initializer.
 */
using Android.App;
using Android.OS;
using Plugin.CurrentActivity;
using Prism;
using Prism.Ioc;

namespace TalveTia.Droid
{
    [Activity(Label = "TalveTia", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            UXForms.UXView.Density = Resources.DisplayMetrics.Density;
            LoadApplication(new App(new AndroidInitializer()));
        }
    }

    public class AndroidInitializer : IPlatformInitializer
    {
        /// <summary>
        /// Adds no Android-specific registrations to the Prism container.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry) { }
    }
}
