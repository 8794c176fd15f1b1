/*
 * Wraps the Geolocator plugin, with a platform service on iOS, to get the device position, the
 * last known position, and conversions between positions and addresses. GetLocationAsync first
 * secures the location permission and checks IsLocationAvailable before asking for a fix. Every
 * async method returns null instead of throwing when the underlying call fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using ZalriTix.Interfaces;

namespace ZalriTix.Services
{
    public class LocationService
    {
        public async Task<Position> GetLocationAsync()
        {
            try
            {
                var permissionStatus = await Helpers.PermissionUtility.CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse());
                // Returns null both when permission is refused and when geolocation is unsupported
                // or off, without telling the caller which.
                if (permissionStatus != PermissionStatus.Granted || !IsLocationAvailable())
                {
                    return null;
                }

                var locator = CrossGeolocator.Current;
                // Accuracy requested from the plugin, in meters.
                locator.DesiredAccuracy = 10;
                // Waits up to 10 seconds with no cancellation token and includes heading; a
                // timeout throws and ends as null.
                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10.0), null, true);
                return position;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public async Task<Position> GetLastKnownLocationAsync()
        {
            try
            {
                // Requests no permission first; anything the plugin throws becomes null.
                var position = await CrossGeolocator.Current.GetLastKnownLocationAsync();
                return position;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public async Task<List<Address>> GetAddressesForPositionAsync(Position position)
        {
            var addresses = new List<Address>();
            try
            {
                // On iOS, reverse geocoding goes through the IGeoLocation implementation
                // registered with DependencyService; other platforms use the plugin directly.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    addresses = await DependencyService.Get<IGeoLocation>().GetAddressesForPositionAsync(position);
                }
                else
                {
                    addresses = (await CrossGeolocator.Current.GetAddressesForPositionAsync(position)).ToList();
                }
                return addresses;
            }
            catch (Exception e)
            {
                // Failure returns null, not the empty list created above.
                return null;
            }
        }

        public async Task<IEnumerable<Position>> GetPositionsForAddressAsync(string strAddress)
        {
            try
            {
                var position = await CrossGeolocator.Current.GetPositionsForAddressAsync(strAddress);
                return position;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public bool IsLocationAvailable()
        {
            // IsSupported is checked before Current is touched, so unsupported platforms answer
            // false instead of failing.
            if (!CrossGeolocator.IsSupported)
                return false;

            return CrossGeolocator.Current.IsGeolocationAvailable;
        }
    }
}
