/*
 * Draws and measures text with a given Typeface while keeping the style of the paint's current
 * typeface, such as bold or italic.
 */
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
        private Typeface typeface;

        public CustomTypefaceSpan(string fontFamily, Typeface typeface) : base(fontFamily)
        {
            this.fontFamily = fontFamily;
            this.typeface = typeface;
        }

        /// <summary>
        /// When the paint has no typeface, the normal style is used.
        /// </summary>
        public override void UpdateDrawState(TextPaint ds) => ds.SetTypeface(Typeface.Create(typeface, ds.Typeface?.Style ?? TypefaceStyle.Normal));

        public override void UpdateMeasureState(TextPaint paint) => paint.SetTypeface(Typeface.Create(typeface, paint.Typeface?.Style ?? TypefaceStyle.Normal));
    }
}
