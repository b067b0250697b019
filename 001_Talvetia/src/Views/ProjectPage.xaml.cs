/*
 * Page code-behind that loads its XAML layout and logs a Google Analytics screen view whenever it
 * appears.
 */
using System;
using Plugin.GoogleAnalytics;
using Xamarin.Forms.Xaml;
namespace TalveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectPage : Controls.BaseContentPage
    {
        public ProjectPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try{
                // Uses the runtime type name, so subclasses report their own.
                GoogleAnalytics.Current.Tracker.SendView(this.GetType().Name);
            }catch(Exception ex){}
        }
    }
}
