using System;
using Android.Graphics;
using Android.Text.Style;
using TalveTia.Droid;

namespace TalveTia.Droid.CustomRenderers
{
   internal class CustomTypefaceSpan : Java.Lang.Object
    {
        private string fontFamily;
        private object p;

        public CustomTypefaceSpan(string fontFamily, object p)
        {
            this.fontFamily = fontFamily;
            this.p = p;
        }
    }
}
