using System.Net;

namespace ValteMex.Orion.Pollers.Framework.ICMP
{
    /// <summary>
    /// ICMP access interface representation.
    /// </summary>
    public interface IIcmpManager
    {
        /// <summary>
        /// Performs echo request against specified <paramref name="address" />
        /// </summary>
        /// <param name="address">Echo request target address.</param>
        /// <param name="requestInfo">Echo request configuration.</param>
        /// <returns>
        /// The <see cref="ValteMex.Net.ICMP.EchoResponse"/> with result of echo request.
        /// </returns>
        Net.ICMP.EchoResponse Echo(IPAddress address, Net.ICMP.EchoRequest requestInfo);
    }
}
