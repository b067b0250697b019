/*
 * Drives video playback on a carousel of tutorial cards. Each card is cast to a Grid, and any
 * MediaElement children are stopped and hidden when their card leaves, then restarted and shown
 * when it appears. On Android, videos in newly added cards go through a delayed stop/play cycle.
 * On each video's first appearance the page waits half a second before showing it, tracked in a
 * shared list. Showing the page sends a screen view to Google Analytics.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using InTheHand.Forms;
using PanCardView;
using PanCardView.Extensions;
using PanCardView.Controls;
using PanCardView.EventArgs;
using Plugin.GoogleAnalytics;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace TalveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialsPage : ContentPage
    {
        /// <summary>
        /// Videos that have already had their first appearance on Android. Entries are never
        /// removed, so the 500 ms wait happens once per element.
        /// </summary>
        List<MediaElement> startedMedia = new List<MediaElement>();
        public TutorialsPage()
        {
            InitializeComponent();

            // Keeps page content inside the iOS safe area.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            carouselView.ItemAppearing += CarouselView_ItemAppearing;
            carouselView.ItemDisappearing += CarouselView_ItemDisappearing;
            carouselView.ChildAdded += CarouselView_ChildAdded;
        }

        private async void CarouselView_ChildAdded(object sender, ElementEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                foreach (var child in ((Grid)e.Element).Children)
                {
                    var media = child as MediaElement;
                    if (media != null)
                    {
                        // On Android, each video in an added card pauses 200 ms before stopping
                        // and again before playing. The cast assumes every added child is a Grid.
                        await Task.Delay(200);
                        media.Stop();
                        await Task.Delay(200);
                        media.Play();
                    }
                }
            }
        }

        private async void TutorialsPage_MediaOpened(object sender, EventArgs e)
        {
            var media = sender as MediaElement;
            if(media == null)
            {
                return;
            }
            // Only the video with StyleId "first" keeps playing after it opens. Others are polled
            // every 250 ms until they report Playing, then stopped.
            if(media.StyleId != "first")
            {
                while(media.CurrentState != MediaElementState.Playing)
                {
                    await Task.Delay(250);
                }
                media.Stop();
            }
        }

        private void CarouselView_ItemDisappearing(CardsView view, ItemDisappearingEventArgs args)
        {
            foreach (var child in ((Grid)args.Item).Children)
            {
                var media = child as MediaElement;
                if(media != null)
                {
                    // Hidden as well as stopped; ItemAppearing sets opacity back to 1 after
                    // restarting.
                    media.Opacity = 0;
                    media.Stop();
                }
            }
        }

        private async void CarouselView_ItemAppearing(CardsView view, ItemAppearingEventArgs args)
        {
            foreach (var child in ((Grid)args.Item).Children)
            {
                var media = child as MediaElement;
                if (media != null)
                {
                    // Stopping before Play makes the video restart from the beginning.
                    media.Stop();
                    media.Play();

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        if (!startedMedia.Contains(media))
                        {
                            // Opacity is still 0 during this wait, so a video appearing for the
                            // first time becomes visible only after 500 ms.
                            await Task.Delay(500);
                            startedMedia.Add(media);
                        }
                    }

                    media.Opacity = 1;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Analytics errors are swallowed so they cannot stop the page from appearing.
                GoogleAnalytics.Current.Tracker.SendView(GetType().Name);
            }
            catch { }
        }
    }
}
