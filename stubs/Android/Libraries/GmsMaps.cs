// Stands in for Google Maps (Android.Gms.Maps, .Model): no map is drawn; the map keeps its camera position and markers.
using System.Collections.Generic;

namespace Android.Gms.Maps.Model
{
    public partial class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            // Stored as given; Play services clamps latitude to -90..90 and wraps longitude into
            // -180..180.
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public partial class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }
    }

    public partial class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
        }

        public LatLng Position { get; }
    }

    public partial class CameraPosition : Java.Lang.Object
    {
        public LatLng Target { get; private set; }
        public float Zoom { get; private set; }

        public static Builder InvokeBuilder()
        {
            return new Builder();
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly CameraPosition _position = new CameraPosition();

            public Builder Target(LatLng target)
            {
                _position.Target = target;
                return this;
            }

            public Builder Zoom(float zoom)
            {
                _position.Zoom = zoom;
                return this;
            }

            public CameraPosition Build()
            {
                // Returns the builder's one instance, so setting Target or Zoom afterwards changes
                // positions already built; Play services' CameraPosition is immutable.
                return _position;
            }
        }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public partial class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(CameraPosition position)
        {
            Position = position;
        }

        internal CameraPosition Position { get; }
    }

    public static partial class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition position)
        {
            return new CameraUpdate(position);
        }
    }

    public partial class GoogleMap : Java.Lang.Object
    {
        public List<Marker> Markers { get; } = new List<Marker>();
        /// <summary>
        /// Null until MoveCamera is called, unlike Play services, where the map always has a camera
        /// position.
        /// </summary>
        public CameraPosition CameraPosition { get; private set; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            Markers.Add(marker);
            return marker;
        }

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Position;
        }
    }

    public partial interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap map);
    }

    public partial class MapFragment : Android.App.Fragment
    {
        readonly GoogleMap _map = new GoogleMap();

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            AndroidStandIn.Host.Post(() => callback.OnMapReady(_map));
        }
    }
}
