/*
 * Builds a page with a street map and a "Go Back" button. The map shows either one pinned place or
 * the whole world, depending on the location list passed to the constructor. The button closes the
 * page by popping it off the modal stack. Whenever the map's visible region changes, the page
 * works out that region's left, right, top and bottom edges in degrees.
 */
using ZalriTix.Helpers;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZalriTix.Views
{
    public class MapView : ContentPage
    {
        public Map map;
        public MapView(List<string> LocDetails)
        {

            map = new Map
            {
                IsShowingUser = true,
                MapType = MapType.Street,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 100.0,
                WidthRequest = 960.0
            };

            // Entry 0 holds "latitude,longitude", entry 1 the address and entry 2 the label.
            // Entries 1 and 2 are only read when entry 0 is non-empty, so the list must then have
            // at least three items.
            if (LocDetails[0].Length > 0)
            {
                var latlong = LocDetails[0].Split(',');
                // Invariant culture means the decimal separator is always '.', as in "51.5,-0.12",
                // whatever the device locale.
                var center = new Position(Convert.ToDouble(latlong[0], CultureInfo.InvariantCulture), Convert.ToDouble(latlong[1], CultureInfo.InvariantCulture));
                Pin pin = new Pin
                {
                    Position = center,
                    Label = LocDetails[2],
                    Address = LocDetails[1],  
                    Type = PinType.Place
                };
                map.Pins.Add(pin);
                map.MoveToRegion(MapSpan.FromCenterAndRadius(center, Distance.FromMiles(5)));
            }
            else
            {
                // A 360-by-360-degree span around (0,0) zooms out to the whole globe.
                map.MoveToRegion(new MapSpan(new Position(0, 0), 360, 360));
            }

            var lastLocationButton = new Button
            {
                Text = "Go Back",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                TextColor = Color.FromHex("#E52020")
            };

            lastLocationButton.Clicked += async (s, e) =>
            {
                // This only works if the page was shown with a modal push.
                await Navigation.PopModalAsync(true);
            };

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { this.map, lastLocationButton },
                BackgroundColor = Color.White
            };

            this.map.PropertyChanged += (sender, e) =>
            {
                // The handler runs on every map property change, and the visible region can be
                // null before the map's first layout.
                if (e.PropertyName == "VisibleRegion" && map.VisibleRegion != null)
                {
                    CalculateBoundingCoordinates(map.VisibleRegion);
                }
            };
        }
        public bool IsLocationAvailable()
        {
            if (!CrossGeolocator.IsSupported)
                return false;

            return CrossGeolocator.Current.IsGeolocationAvailable;
        }
        /// <summary>
        /// Each edge is the center plus or minus half the span.
        /// </summary>
        private static void CalculateBoundingCoordinates(MapSpan region)
        {
            var center = region.Center;

            var halfHeightDegrees = region.LatitudeDegrees / 2;
            var halfWidthDegrees = region.LongitudeDegrees / 2;

            var left = center.Longitude - halfWidthDegrees;
            var right = center.Longitude + halfWidthDegrees;
            var top = center.Latitude + halfHeightDegrees;
            var bottom = center.Latitude - halfHeightDegrees;

            // Adjust for International Date Line (+/- 180 degrees longitude)
            if (left < -180) left = 180 + (180 + left);
            // Edges past ±180 wrap around: for example, a center longitude of 170 with a span of
            // 30 gives a right edge of 185, which becomes (185-180)-180 = -175.
            if (right > 180) right = (right - 180) - 180;
        }
    }
}
