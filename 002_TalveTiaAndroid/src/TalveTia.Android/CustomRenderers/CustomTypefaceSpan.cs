using System;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using TalveTia.Droid;

namespace TalveTia.Droid.CustomRenderers
{
   internal class CustomTypefaceSpan : TypefaceSpan
    {
        private string fontFamily;
        private object p;

        public CustomTypefaceSpan(string fontFamily, object p) : base(fontFamily)
        {
            this.fontFamily = fontFamily;
            this.p = p;
        }

        public override void UpdateDrawState(TextPaint ds) => ds.SetTypeface(Typeface.Create((Typeface)p, ds.Typeface?.Style ?? TypefaceStyle.Normal));

        public override void UpdateMeasureState(TextPaint paint) => paint.SetTypeface(Typeface.Create((Typeface)p, paint.Typeface?.Style ?? TypefaceStyle.Normal));
    }
}
