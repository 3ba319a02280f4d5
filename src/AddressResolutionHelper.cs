/*
 * Turns a host name into one IP address and an IP address back into a host name. Any failure or
 * empty answer is logged and the caller's current value is returned instead of an exception.
 * Forward lookup queries DNS, then picks one address by the preferred family (4 or 6). It keeps
 * the current address when DNS still returns it and its family matches that preference. Reverse
 * lookup goes through DnsHelper: a reverse query for IPv6, and an IPv4 host entry lookup
 * (optionally with NetBIOS) for everything else. The class keeps no state besides the shared log.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ValteMex.Logging;
using ValteMex.Orion.Common;

namespace ValteMex.Orion.Pollers.Framework
{
    /// <summary>
    /// DNS utils API wrapper
    /// </summary>
    public static class AddressResolutionHelper
    {
        static private readonly Log log = new Log();

        /// <summary>
        /// Only 4 and 6 are tested for preferedAddressType. Any value other than 6 takes the IPv4
        /// path in the final selection, but such a value never passes the "keep current address"
        /// check.
        /// </summary>
        public static IPAddress LookupAddress(string hostname, IPAddress currentIP, int preferedAddressType)
        {
            if (string.IsNullOrEmpty(hostname))
            {
                log.ErrorFormat("Skiping forward DNS lookup for IP {0}, because HostName is empty ", currentIP);
                // An empty or null host name returns currentIP unchanged, even when currentIP
                // itself is null.
                return currentIP;
            }

            IPHostEntry dnsResult;

            try
            {
                dnsResult = Dns.GetHostEntry(hostname);
            }
            catch (Exception ex)
            {
                // Any exception from Dns.GetHostEntry is logged and swallowed, so DNS outages
                // leave the node's address as it was.
                log.Error(string.Format("Forward DNS query for '{0}' failed", hostname), ex);
                return currentIP;
            }

            // An answer with no records also keeps the current address instead of clearing it.
            if (dnsResult.AddressList.Length == 0)
            {
                if (log.IsDebugEnabled)
                    log.DebugFormat("Forward DNS query for '{0}' returned 0 records, keeping currently assigned IP {1}", hostname, currentIP.ToString());

                return currentIP;
            }

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Preferred IP for {0} is IPv{1}", hostname, preferedAddressType);
                foreach (var ip in dnsResult.AddressList)
                    log.DebugFormat("DNS response for {0}: IPAddress: {1}, Family:{2}, LinkLocal:{3}, Multicast:{4}, SiteLocal{5}",
                        hostname, ip.ToString(), ip.AddressFamily, ip.IsIPv6LinkLocal, ip.IsIPv6Multicast, ip.IsIPv6SiteLocal);
            }

            if (dnsResult.AddressList.Contains(currentIP))
            {
                //IPv4 current preferred IPv4
                //IPv6 current preferred IPv6
                if ((currentIP.AddressFamily == AddressFamily.InterNetwork && preferedAddressType == 4) ||
                    (currentIP.AddressFamily == AddressFamily.InterNetworkV6 && preferedAddressType == 6))
                {
                    return currentIP;
                }
            }

            // A single record is returned as is, whatever its family and whatever the preference.
            if (dnsResult.AddressList.Length == 1)
                return dnsResult.AddressList[0];


            IPAddress ipV4 = null;
            IPAddress ipV6 = null;
            foreach (IPAddress ipAddress in dnsResult.AddressList)
            {
                //IPv4
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipV4 = ipAddress;
                    //if we prefer IPv4
                    if (preferedAddressType == 4)
                    {
                        //use the first available one
                        break;
                    }
                }
                else if (ipAddress.AddressFamily == AddressFamily.InterNetworkV6 && !ipAddress.IsIPv6LinkLocal)
                {
                    ipV6 = ipAddress;
                    //if we prefer IPv6
                    if ( preferedAddressType == 6)
                    {
                        //use the first available one
                        break;
                    }
                }
            }

            //if we prefer IPv6
            if (preferedAddressType == 6)
            {
                //if we found IPv6
                if (ipV6 != null)
                {
                    //use IPv6
                    return ipV6;
                }

                //otherwise find if there is link local address
                IPAddress linkLocal = dnsResult.AddressList.FirstOrDefault(n => n.AddressFamily == AddressFamily.InterNetworkV6);
                // ipV6 being null here means the loop ran to the end without finding a
                // non-link-local IPv6. So any IPv6 that FirstOrDefault finds is link-local, and it
                // is used only as the last choice before the first record.
                if (linkLocal != null)
                {
                    //use link local
                    return linkLocal;
                }
            }
            else//if we prefer IPv4
            {
                //if we found IPv4
                if (ipV4 != null)
                {
                    //use it
                    return ipV4;
                }
                //otherwise find if there is IPv6 address
                if (ipV6 != null)
                {
                    //use IPv6
                    return ipV6;
                }
            }

            //use first one
            return dnsResult.AddressList[0];
        }

        /// <summary>
        /// The lookup is routed by address family: IPv6 goes through DnsHelper.ReverseLookup, and
        /// every other family goes through GetIPv4HostEntry with the NetBIOS flag. A successful
        /// result is returned even when it differs from currentHostName.
        /// </summary>
        public static string LookupName(IPAddress ipAddress, string currentHostName, bool useNetBios)
        {
            string result;

            if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                try
                {
                    result = DnsHelper.ReverseLookup(ipAddress);
                }
                catch (Exception ex)
                {
                    // A failed reverse lookup is only a debug message, not an error, and the
                    // caller keeps its existing host name.
                    log.Debug(string.Format("Reverse DNS lookup for IP {0} failed, keeping current hostname '{1}'", ipAddress, currentHostName), ex);
                    return currentHostName;
                }
            }
            else
            {
                try
                {
                    var hostEntry = DnsHelper.GetIPv4HostEntry(ipAddress, useNetBios);
                    result = hostEntry.HostName;
                }
                catch (Exception ex)
                {
                    log.Debug(string.Format("Reverse DNS lookup for IP {0} failed, keeping current hostname '{1}'", ipAddress, currentHostName), ex);
                    return currentHostName;
                }
            }

            // Formatting of the result message is skipped unless debug logging is on.
            if (log.IsDebugEnabled)
                log.DebugFormat("Reverse DNS lookup result for {0} is {1}", ipAddress, result);

            return result;
        }
    }
}
