// Stand-in for Xamarin.Forms.GoogleMaps.Android: the MapRenderer over a native GoogleMap. Once attached, the
// map reports its visible region (as the real map does when its camera settles), and gives markers for pins.
using System.ComponentModel;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.GoogleMaps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>
    {
        public MapRenderer(Context context) : base(context) { }

        public GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            if (Control != null) return;
            SetNativeControl(new MapView(Context));
            NativeMap = new GoogleMap();
            OnElementPropertyChanged(Element, new PropertyChangedEventArgs("VisibleRegion"));
        }

        public Marker MarkerFor(Pin pin) =>
            new Marker(NativeMap, new LatLng(pin.Position.Latitude, pin.Position.Longitude), pin.Label, pin.Address);
    }
}
