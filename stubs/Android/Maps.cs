// Stands in for Google Play Services maps (Android.Gms.Maps), Xamarin.Forms.Maps.Android (MapRenderer, FormsMaps) and Plugin.CurrentActivity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView : Android.Views.ViewGroup
    {
        public MapView(Context context) : base(context)
        {
        }

        // The map this view shows; the phone reads its markers here.
        public GoogleMap Map { get; } = new GoogleMap();

        /// <summary>
        /// This stub calls back at once, on the caller's thread, where Google's MapView calls back
        /// on the main thread once the map is ready.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => callback.OnMapReady(Map);
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; } = true;
        public bool ScrollGesturesEnabled { get; set; } = true;
        public bool MyLocationButtonEnabled { get; set; } = true;
        public bool MapToolbarEnabled { get; set; } = true;
    }

    public class GoogleMap : Java.Lang.Object
    {
        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker)
            {
                Marker = marker;
            }

            public Marker Marker { get; }
        }

        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public UiSettings UiSettings { get; } = new UiSettings();
        public bool TrafficEnabled { get; set; }
        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }
        public List<Marker> Markers { get; } = new List<Marker>();

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            Markers.Add(marker);
            return marker;
        }

        // The user taps the info window of Markers[index].
        public void PerformInfoWindowClick(int index) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(Markers[index]));
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public LatLng Position { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        /// <summary>
        /// The anchor is ignored here, where Google Maps uses it to place the marker's icon on its
        /// position.
        /// </summary>
        public MarkerOptions Anchor(float u, float v) => this;
    }

    public class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Title = options.Title;
            Snippet = options.Snippet;
            Position = options.Position;
            Icon = options.Icon;
        }

        public string Title { get; set; }
        public string Snippet { get; set; }
        public LatLng Position { get; set; }
        public BitmapDescriptor Icon { get; }
        /// <summary>
        /// This stub does nothing here, where Google Maps opens the marker's info window.
        /// </summary>
        public void ShowInfoWindow()
        {
        }

        public void Remove() => map.Markers.Remove(this);
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>
        /// This stub does nothing here, where Xamarin.Forms.Maps sets up the Google Maps SDK before
        /// any map is shown.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    // Gets the GoogleMap, calls OnMapReady, then keeps one marker per pin as Pins change.
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        readonly Dictionary<Pin, Marker> markers = new Dictionary<Pin, Marker>();

        protected GoogleMap NativeMap;

        public MapRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new MapView(Context));
            ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
            Control.GetMapAsync(this);
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            NativeMap = map;
            OnMapReady(map);
            AddPins((IList)Element.Pins);
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
        }

        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label).SetSnippet(pin.Address);

        void AddPins(IList pins)
        {
            foreach (Pin pin in pins)
                markers[pin] = NativeMap.AddMarker(CreateMarker(pin));
        }

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NativeMap == null)
                return;
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var marker in markers.Values)
                    marker.Remove();
                markers.Clear();
            }
            foreach (Pin pin in e.OldItems ?? Array.Empty<Pin>())
            {
                markers[pin].Remove();
                markers.Remove(pin);
            }
            if (e.NewItems != null)
                AddPins(e.NewItems);
        }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Context AppContext => Application.Context;

        /// <summary>
        /// This stub does nothing here, where Plugin.CurrentActivity registers for activity
        /// lifecycle callbacks so that it can track the current activity.
        /// </summary>
        public void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
