// Stand-in for Xamarin.Forms.GoogleMaps: Map (Pins, pins built from ItemsSource + ItemTemplate, MoveToRegion /
// VisibleRegion, MapClicked / InfoWindowClicked raised by the device through the Send* methods), Pin,
// Position, Distance, MapSpan, BitmapDescriptor.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString() => FormattableString.Invariant($"{Latitude}, {Longitude}");
    }

    public struct Distance
    {
        public Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string id) => Id = id;

        public string Id { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName);
    }

    public enum MapType { Street, Satellite, Hybrid, None, Terrain }

    public class Pin : BindableObject
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(BitmapDescriptor), typeof(Pin));

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }

        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

        public BitmapDescriptor Icon { get => (BitmapDescriptor)GetValue(IconProperty); set => SetValue(IconProperty, value); }
    }

    public sealed class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Position point) => Point = point;

        public Position Point { get; }
    }

    public sealed class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin) => Pin = pin;

        public Pin Pin { get; }
    }

    public class Map : View
    {
        // Registered under the name "IEnumerable", as in the library: PropertyChanged reports that name.
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(IEnumerable), typeof(IEnumerable), typeof(IEnumerable), null,
            propertyChanged: (b, o, n) =>
            {
                var map = (Map)b;
                if (o is INotifyCollectionChanged old) old.CollectionChanged -= map.OnItemsChanged;
                if (n is INotifyCollectionChanged items) items.CollectionChanged += map.OnItemsChanged;
                map.CreatePins();
            });
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map),
            propertyChanged: (b, o, n) => { if (((Map)b).ItemsSource != null) ((Map)b).CreatePins(); });
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        private MapSpan _visibleRegion;

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }

        public MapSpan VisibleRegion
        {
            get => _visibleRegion;
            private set
            {
                _visibleRegion = value;
                OnPropertyChanged();
            }
        }

        public event EventHandler<MapClickedEventArgs> MapClicked;

        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

        /// <summary>
        /// The animate flag is ignored and VisibleRegion is set at once, which raises
        /// PropertyChanged straight away; in the library the map only requests the camera move, and
        /// VisibleRegion is updated later when the native map reports its new region.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan, bool animate = true) => VisibleRegion = mapSpan;

        // The device: a tap on the map, on a pin's info window.
        public void SendMapClicked(Position point) => MapClicked?.Invoke(this, new MapClickedEventArgs(point));

        public void SendInfoWindowClicked(Pin pin) => InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));

        /// <summary>
        /// Every collection change rebuilds all pins from scratch, so every Pin object is replaced;
        /// the library's Map instead adds or removes just the pins of the changed items and clears
        /// them only on a reset.
        /// </summary>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => CreatePins();

        private void CreatePins()
        {
            Pins.Clear();
            if (ItemsSource == null || ItemTemplate == null) return;
            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var pin = (Pin)template.CreateContent();
                pin.BindingContext = item;
                Pins.Add(pin);
            }
        }
    }
}
