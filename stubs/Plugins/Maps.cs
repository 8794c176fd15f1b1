// Stands in for Xamarin.Forms.Maps: a map view holding its pins and the region it shows, as plain data.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street }
    public enum PinType { Place, SavedPin }

    public readonly record struct Position(double Latitude, double Longitude);

    public readonly struct Distance
    {
        Distance(double meters) => Meters = meters;
        public double Meters { get; }
        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
    }

    public class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }
        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        // About 111.32 km to a degree of latitude; a degree of longitude shrinks with cos(latitude).
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var lat = 2 * radius.Meters / 111320;
            return new MapSpan(center, lat, Math.Min(360, lat / Math.Cos(center.Latitude * Math.PI / 180)));
        }
    }

    public class Pin
    {
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public PinType Type { get; set; }
    }

    public class Map : View
    {
        public bool IsShowingUser { get; set; }
        public MapType MapType { get; set; }
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Unlike Xamarin.Forms.Maps, which throws on a null region and leaves VisibleRegion to the
        /// platform renderer once the map has moved, this stub accepts null and sets VisibleRegion
        /// at once.
        /// </summary>
        public void MoveToRegion(MapSpan region)
        {
            VisibleRegion = region;
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}
