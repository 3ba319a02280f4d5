namespace ValteMex.Orion.Pollers.Framework.SNMP
{
    /// <summary>
    /// SNMP access interface representation.
    /// </summary>
    public interface ISnmpManager
    {
        /// <summary>
        /// Performs SNMP query described by <paramref name="request" />
        /// </summary>
        /// <param name="request">SNMP request with target, security settings and OIDs.</param>
        /// <returns>
        /// The <see cref="ValteMex.Net.SNMP.SNMPResponse"/> with result of the query.
        /// </returns>
        Net.SNMP.SNMPResponse Query(Net.SNMP.SNMPRequest request);
    }
}
