// Stand-in for Xamarin.Android.Support (v4 DrawerLayout, v7 AppCompatTextView): the drawer the Forms menu sits in.
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }

        /// <summary>
        /// Empty here; the real DrawerLayout methods open and close the drawer.
        /// </summary>
        public virtual void OpenDrawer(View drawerView) { }
        public virtual void OpenDrawer(View drawerView, bool animate) { }
        public virtual void OpenDrawer(int gravity) { }
        public virtual void OpenDrawer(int gravity, bool animate) { }
        public virtual void CloseDrawers() { }
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context) { }
    }
}
