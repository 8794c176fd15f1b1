// Stands in for Plugin.Geolocator: the position is asked of the user as "lat,lon". There is no
// geocoding service here, so address lookups find nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using PluginStandIns;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Address
    {
        public string FeatureName { get; set; }
        public string SubLocality { get; set; }
        public string Locality { get; set; }
        public string CountryCode { get; set; }
        public string PostalCode { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationAvailable { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<Position> GetLastKnownLocationAsync();
        Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position);
        Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address);
    }
}

namespace Plugin.Geolocator
{
    public class GeolocatorStandIn : IGeolocator
    {
        Position last;
        public double DesiredAccuracy { get; set; }
        public bool IsGeolocationAvailable => true;

        /// <summary>
        /// timeout, token and includeHeading are ignored and DesiredAccuracy is never read; the
        /// plugin uses them when it reads the device's location.
        /// </summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            var answer = await Screen.Ask("Location", "Your position as lat,lon");
            if (string.IsNullOrEmpty(answer))
                return null;
            var parts = answer.Split(',');
            return last = new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Only a position typed in during this run is returned here, while the plugin asks the
        /// platform for its cached fix.
        /// </summary>
        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(last);
        public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position) => Task.FromResult(Enumerable.Empty<Address>());
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address) => Task.FromResult(Enumerable.Empty<Position>());
    }

    public static class CrossGeolocator
    {
        public static bool IsSupported => true;
        public static IGeolocator Current { get; } = new GeolocatorStandIn();
    }
}
