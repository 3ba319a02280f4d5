// Stand-in for the maker's ValteMex.Orion.Common name resolution and OS version helpers (DNS only, no NetBIOS).
using System;
using System.Net;

namespace ValteMex.Orion.Common
{
	public static class DnsHelper
	{
		public static string ReverseLookup(IPAddress address)
		{
			return Dns.GetHostEntry(address).HostName;
		}

		public static IPHostEntry GetIPv4HostEntry(IPAddress address, bool useNetBios)
		{
			return Dns.GetHostEntry(address);
		}
	}

	public static class OSVersionHelper
	{
		public static bool IsWindows2000OrAbove(Version version)
		{
			return version >= new Version(5, 0);
		}
	}
}
