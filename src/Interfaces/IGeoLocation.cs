/*
 * Reverse-geocodes a Plugin.Geolocator position into a list of addresses, asynchronously.
 */
using Plugin.Geolocator.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZalriTix.Interfaces
{
    public interface IGeoLocation
    {
        Task<List<Address>> GetAddressesForPositionAsync(Position position);
    }
}
