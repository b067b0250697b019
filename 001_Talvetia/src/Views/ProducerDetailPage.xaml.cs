/*
 * Page that builds its XAML layout and reports each appearance as an analytics screen view named
 * after its runtime class.
 */
using TalveTia.Controls;
using TalveTia.Models;
using Plugin.GoogleAnalytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalveTia.Views
{
	public partial class ProducerDetailPage : BaseContentPage
	{
		public ProducerDetailPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Tracker errors are swallowed so the page still appears.
			try
			{
				GoogleAnalytics.Current.Tracker.SendView(GetType().Name);
			}
			catch
			{
			}
		}
	}
}
