// Stand-in for Xamarin.GooglePlayServices.Maps (Android.Gms.Maps): the native map with its info-window adapter,
// and markers whose info window is asked from that adapter.
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Views;

namespace Android.Gms.Maps
{
    public class GoogleMap : Java.Lang.Object
    {
        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }

        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;
        public Projection Projection { get; } = new Projection();
    }

    public class Projection : Java.Lang.Object
    {
        /// <summary>
        /// Always (0,0) here; the real Projection converts the coordinate to screen pixels.
        /// </summary>
        public Point ToScreenLocation(LatLng location) => new Point();
    }

    public class MapView : ViewGroup
    {
        public MapView(Context context) : base(context) { }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Marker : Java.Lang.Object
    {
        private readonly GoogleMap _map;

        public Marker(GoogleMap map, LatLng position, string title, string snippet)
        {
            _map = map;
            Position = position;
            Title = title;
            Snippet = snippet;
        }

        public LatLng Position { get; }
        public string Title { get; }
        public string Snippet { get; }
        public bool IsInfoWindowShown { get; private set; }

        // Shows the info window as the map would: the adapter's window, else its contents (null without adapter).
        public View ShowInfoWindow()
        {
            // The stub returns the built view; the real ShowInfoWindow returns nothing, and the
            // map draws the window itself.
            IsInfoWindowShown = true;
            var adapter = _map.InfoWindowAdapter;
            return adapter?.GetInfoWindow(this) ?? adapter?.GetInfoContents(this);
        }
    }
}
