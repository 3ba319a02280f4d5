/*
 * Holds a target IP address that defaults to IPAddress.Any. For data contract serialization the
 * address is written as text under the member name "IP" and parsed back from it.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework.ICMP
{
    /// <summary>
    /// IcmpSettings base class. Contains Ip property.
    /// </summary>
    [Serializable]
    [DataContract(Name = "IcmpSettings", Namespace = "http://schemas.valtemex.com/2008/Orion")]
    public class IcmpSettings : SettingsBase
    {
        public IcmpSettings()
        {
        	TargetIP = IPAddress.Any;
        }

        /// <summary>
        /// IP Address of the target.
        /// </summary>
        public IPAddress TargetIP { get; set; }

        /// <summary>
        /// Only this string is serialized; TargetIP itself carries no DataMember. On read,
        /// IPAddress.Parse throws for malformed text, so bad input fails deserialization.
        /// </summary>
        [DataMember(Name = "IP")]
        private string TargetIPStr
        {
        	get { return TargetIP.ToString(); }
        	set { TargetIP = IPAddress.Parse(value); }
        }

        public override object Clone()
        {
            // Copies the address bytes into a new IPAddress, so the clone does not share the
            // instance. Only TargetIP is set on the copy; everything else keeps its constructor
            // defaults.
            return new IcmpSettings()
            {
                TargetIP = new IPAddress(TargetIP.GetAddressBytes()),
            };
        }
    }
}
