/*
 * Turns a font name into an Android Typeface, loading the file from the app's assets first and
 * falling back to a system family of that name.
 */
using System;
using Android.Content.Res;
using Android.Graphics;

namespace TalveTia.Droid.Utils
{
    public static class FontLoader
    {
        public static Typeface LoadFont(string fontName, AssetManager mgr)
        {
            Typeface tf;

            string tffile;

            // For example "MyFont.ttf#MyFont" gives the asset path "MyFont.ttf"; a name without
            // '#' is used whole.
            if (fontName.Contains("#"))
                tffile = fontName.Split('#')[0]; // font file name precedes '#'
            else
                tffile = fontName;

            try
            {
                tf = Typeface.CreateFromAsset(mgr, tffile);
            }
            catch (Java.Lang.RuntimeException)
            {
                // When the asset cannot be loaded a Java RuntimeException is caught, and the
                // lowercased name is then requested as a normal-style system family.
                tf = Typeface.Create(tffile.ToLower(), TypefaceStyle.Normal);
            }

            return tf;
        }
    }
}
