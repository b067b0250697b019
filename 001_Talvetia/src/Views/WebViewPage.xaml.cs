/*
 * Code-behind for a page that builds its XAML layout and, each time it appears, reports a view
 * named PrivacyPolicyPage to analytics, ignoring any failure.
 */
using Xamarin.Forms.Xaml;
using Plugin.GoogleAnalytics;

namespace TalveTia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebViewPage : Controls.BaseContentPage
	{
		public WebViewPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				GoogleAnalytics.Current.Tracker.SendView("PrivacyPolicyPage");
			}
			catch { }

		}
	}
}
