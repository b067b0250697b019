using System;
using Android.Graphics;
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
    }
}
