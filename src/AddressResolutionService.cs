/*
 * Exposes AddressResolutionHelper's two static lookups through IAddressResolutionService by
 * forwarding every argument unchanged. The class holds no state, so any number of instances behave
 * identically.
 */
using System.Net;

namespace ValteMex.Orion.Pollers.Framework
{
    /// <summary>
    /// Address resolution service delegating to <see cref="AddressResolutionHelper"/>
    /// </summary>
    public class AddressResolutionService : IAddressResolutionService
    {
        public IPAddress LookupAddress(string hostname, IPAddress currentIP, int preferedAddressType)
        {
            return AddressResolutionHelper.LookupAddress(hostname, currentIP, preferedAddressType);
        }

        public string LookupName(IPAddress ipAddress, string currentHostName, bool useNetBios)
        {
            return AddressResolutionHelper.LookupName(ipAddress, currentHostName, useNetBios);
        }
    }
}
