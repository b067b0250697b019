/*
 * Replaces the drawer behaviour of the master-detail page used for MainPage. Every attempt to open
 * a drawer is forwarded to MainPage.OnMenuButtonPressed instead of sliding a drawer in. Any touch
 * on the layout closes open drawers and is consumed.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using TalveTia.Droid;
using TalveTia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(MainPage), typeof(TalveTia.Droid.CustomRenderers.MasterDetailPageRenderer))]
namespace TalveTia.Droid.CustomRenderers
{
    class MasterDetailPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.MasterDetailPageRenderer
    {
        /// <summary>
        /// Hides the base Element with a MainPage-typed copy that is set on each element change; it
        /// is null when the new element is not a MainPage, and the OpenDrawer overrides then do
        /// nothing.
        /// </summary>
        private MainPage Element { get; set; }

        public MasterDetailPageRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
            base.OnElementChanged(oldElement, newElement);

            Element = newElement as MainPage;
        }

        /// <summary>
        /// Returning true consumes every touch, so the base drawer dragging never receives it.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            CloseDrawers();
            return true;
        }

        public override void OpenDrawer(View drawerView)
        {
            Element?.OnMenuButtonPressed();
        }

        public override void OpenDrawer(View drawerView, bool animate)
        {
            Element?.OnMenuButtonPressed();
        }

        public override void OpenDrawer(int gravity)
        {
            Element?.OnMenuButtonPressed();
        }

        public override void OpenDrawer(int gravity, bool animate)
        {
            Element?.OnMenuButtonPressed();
        }
    }
}
