/*
 * Renders an HtmlTextView on Android by parsing its Text as HTML into a spannable string. When a
 * FontFamily is set, it lays a loaded typeface span over every style range. It also gives the
 * TextView clickable links in the label's link colour. UpdateText does all of this work, running
 * once the native control exists and again whenever Text or HtmlLinkColor changes.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Widget;
using TalveTia.Controls;
using TalveTia.Droid;
using TalveTia.Droid.CustomRenderers;
using TalveTia.Droid.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AppCompatTextView = Android.Support.V7.Widget.AppCompatTextView;

[assembly: ExportRenderer(typeof(HtmlTextView), typeof(HtmlTextViewRenderer))]
namespace TalveTia.Droid.CustomRenderers
{
    public class HtmlTextViewRenderer : LabelRenderer
    {
        public HtmlTextViewRenderer(Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // UpdateText needs the native TextView, so nothing is applied while Control is still
            // null.
            if (this.Control != null)
            {
                this.UpdateText();
            }
        }

        [Java.Lang.SuppressWarnings]
        private void UpdateText()
        {
            var label = Element as HtmlTextView;
            if (label != null && Control != null)
            {
                // With no text the method returns before touching the control, so the control
                // keeps whatever it showed before.
                if (label.Text == null) { return; }

                SpannableString spannable;
                // From API 24 the parser takes a flags argument; ModeLegacy asks for the same
                // paragraph handling as the one-argument call used on older versions.
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    spannable = new SpannableString(Html.FromHtml(label.Text, FromHtmlOptions.ModeLegacy));
                }
                else
                {
                    spannable = new SpannableString(Html.FromHtml(label.Text));
                }

                if (label.FontFamily != null)
                {
                    // Each StyleSpan found here keeps its range, and a second span carrying the
                    // loaded font is added over the same start and end. Its exclusive bounds mean
                    // text inserted at either edge is not covered by it.
                    Java.Lang.Object[] spans = spannable.GetSpans(0, spannable.Length(), Java.Lang.Class.FromType(typeof(Android.Text.Style.StyleSpan)));
                    foreach (var span in spans)
                    {
                        int start = spannable.GetSpanStart(span);
                        int end = spannable.GetSpanEnd(span);

                        spannable.SetSpan(new CustomTypefaceSpan(label.FontFamily, FontLoader.LoadFont(label.FontFamily, Context.Assets)),
                            start, end, SpanTypes.ExclusiveExclusive);
                    }
                }

                Control.SetText(spannable, TextView.BufferType.Spannable);

                Control.SetLinkTextColor(label.HtmlLinkColor.ToAndroid());
                // Without LinkMovementMethod the links would show in the link colour but would not
                // respond to taps.
                Control.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // A colour change also re-parses the whole text, because the link colour is only
            // applied inside UpdateText.
            if (e.PropertyName == "Text")
            {
                this.UpdateText();
            }
            else if (e.PropertyName == "HtmlLinkColor")
            {
                this.UpdateText();
            }
        }
    }
}
