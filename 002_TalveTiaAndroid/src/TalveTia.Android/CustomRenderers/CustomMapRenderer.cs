/*
 * Replaces the map's marker popup content with an inflated layout showing the marker's title,
 * phone number and address, and turns the address and phone rows into buttons that open driving
 * navigation or the phone dialer, each logging an analytics event first. GetInfoContents builds
 * the view and stores the marker and view in fields. DispatchTouchEvent reads those fields to
 * shift each touch into the popup's coordinates so its rows can react. Button_Touch turns a
 * release inside a row into that row's click. The adapter is registered when the VisibleRegion
 * property changes.
 */
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TalveTia.Droid;
using TalveTia.Droid.CustomRenderers;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps.Android;
using Xamarin.Forms.Platform.Android;
using Point = Android.Graphics.Point;
using View = Android.Views.View;
using Xamarin.Essentials;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Plugin.CurrentActivity;
using Plugin.GoogleAnalytics.Abstractions;
using Plugin.GoogleAnalytics;

[assembly: ExportRenderer(typeof(Map), typeof(CustomMapRenderer))]
namespace TalveTia.Droid.CustomRenderers
{
    class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Marker whose popup was built last; null until GetInfoContents first succeeds, which
        /// disables touch forwarding.
        /// </summary>
        private Marker marker;
        /// <summary>
        /// View returned for that marker; its Width and Height drive the touch offset.
        /// </summary>
        private View infoWindow;

        public CustomMapRenderer(Context c) : base(c)
        {
        }

        public View GetInfoContents(Marker marker)
        {
            if (Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) is LayoutInflater inflater)
            {
                View view = inflater.Inflate(Resource.Layout.infowindow, null);

                // The snippet is read as "phone§address": "0123§Main St" gives phone "0123" and
                // address "Main St", a snippet without '§' gives only a phone, extra parts are
                // ignored, and a null snippet leaves both null.
                var snippetParts = marker?.Snippet?.Split('§');

                string phoneNumber = null;
                string address = null;

                if (snippetParts != null && snippetParts.Length > 0)
                {
                    phoneNumber = snippetParts[0];
                }

                if (snippetParts != null && snippetParts.Length > 1)
                {
                    address = snippetParts[1];
                }

                var titleTextView = view.FindViewById<TextView>(Resource.Id.titoloTextView);
                var addressTextView = view.FindViewById<TextView>(Resource.Id.subTextView);
                var phoneNumberTextView = view.FindViewById<TextView>(Resource.Id.telephoneTextView);

                if (titleTextView != null)
                    titleTextView.Text = marker?.Title ?? "";
                if (addressTextView != null)
                    addressTextView.Text = address ?? "";
                if (phoneNumberTextView != null)
                    phoneNumberTextView.Text = phoneNumber ?? "";

                // Unlike the text views, this row is used without a null check.
                LinearLayout addressLayout = view.FindViewById<LinearLayout>(Resource.Id.addressLayout);
                addressLayout.Clickable = true;
                // Touches reach this row as copies sent from DispatchTouchEvent, and Button_Touch
                // converts them into the Click below.
                addressLayout.Touch += Button_Touch;
                addressLayout.Click += async (sender, args) =>
                {
                    try
                    {
                        // Checks the captured parameter, not the field, so the click acts on the
                        // marker this view was built for.
                        if (marker == null) return;
                        GoogleAnalytics.Current.Tracker.SendEvent("Producer", "Navigate", marker.Title ?? "");
                        await Xamarin.Essentials.Map.OpenAsync(marker.Position.Latitude, marker.Position.Longitude, new MapLaunchOptions
                        {
                            Name = marker.Title ?? "",
                            NavigationMode = NavigationMode.Driving
                        });
                    }
                    catch
                    {
                    }
                };

                LinearLayout phoneNumberLayout = view.FindViewById<LinearLayout>(Resource.Id.telephoneLayout);
                phoneNumberLayout.Clickable = true;
                phoneNumberLayout.Touch += Button_Touch;
                phoneNumberLayout.Click += (sender, args) =>
                {
                    // An empty or whitespace phone number makes the row do nothing.
                    if (string.IsNullOrWhiteSpace(phoneNumber))
                    {
                        return;
                    }

                    try
                    {
                        GoogleAnalytics.Current.Tracker.SendEvent("Producer", "Call", marker.Title ?? "");
                        PhoneDialer.Open(phoneNumber);
                    }
                    catch
                    {
                    }
                };

                // Saved only on success so DispatchTouchEvent can locate the popup on screen.
                this.marker = marker;
                this.infoWindow = view;
                return view;
            }

            return null;
        }

        private void Button_Touch(object sender, View.TouchEventArgs e)
        {
            if (sender is View view)
            {
                var touchPosX = e.Event.GetX();
                var touchPosY = e.Event.GetY();

                // Event coordinates are relative to the row, so a 300-wide row ignores a release
                // at x = 310 and only releases inside its bounds count as clicks.
                if (0.0f <= touchPosX && touchPosX <= view.Width && 0.0f <= touchPosY && touchPosY <= view.Height)
                {
                    switch (e.Event.ActionMasked)
                    {
                        case MotionEventActions.Up:
                            {
                                view.CallOnClick();
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Null keeps the map's default popup frame, with GetInfoContents supplying what goes
        /// inside it.
        /// </summary>
        public View GetInfoWindow(Marker marker)
        {
            return null;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "VisibleRegion")
            {
                // Runs again on every VisibleRegion change, setting this same renderer each time.
                NativeMap.SetInfoWindowAdapter(this);
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Stops parent views from taking gestures away from the map.
            Parent.RequestDisallowInterceptTouchEvent(true);
            var isInfoWindowShown = false;
            if (marker != null && marker.IsInfoWindowShown && NativeMap != null && infoWindow != null)
            {
                var point = NativeMap.Projection.ToScreenLocation(marker.Position);
                var copiedEvent = MotionEvent.Obtain(e);
                // Assumes the popup is centred on the marker point with its bottom half its height
                // above it; with the point at (500,800) and a 200x100 popup the offset is
                // (-400,-650), so a tap at (450,720) becomes (50,70) inside the popup.
                copiedEvent.OffsetLocation((-point.X + infoWindow.Width / 2), (-point.Y + (3 * (infoWindow.Height / 2))));
                isInfoWindowShown = infoWindow.DispatchTouchEvent(copiedEvent);
                // Only the copy is recycled; the original event is still passed to the base class.
                copiedEvent.Recycle();
            }

            // When the popup handles the touch, the map does not receive it.
            if (isInfoWindowShown)
            {
                return true;
            }

            return base.DispatchTouchEvent(e);
        }

        /// <summary>
        /// Reports every touch as handled by returning true.
        /// </summary>
        class TouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            public bool OnTouch(View v, MotionEvent e)
            {
                return true;
            }
        }
    }
}
