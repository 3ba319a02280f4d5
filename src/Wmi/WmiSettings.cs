/*
 * Per-node WMI settings holding only the target address, which travels in serialized data as the
 * string member "IP".
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework.WMI
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.valtemex.com/2008/Orion", Name = "WmiSettings")]
    public class WmiSettings : SettingsBase
    {
        public IPAddress TargetIP { get; set; }

        /// <summary>
        /// The getter throws when TargetIP is null, and the setter throws FormatException for any
        /// string that IPAddress.Parse rejects.
        /// </summary>
        [DataMember(Name = "IP")]
        private string TargetIPStr
        {
            get { return TargetIP.ToString(); }
            set { TargetIP = IPAddress.Parse(value); }
        }

        public WmiSettings()
        {
            TargetIP = IPAddress.Any;
        }

        public override string ToString()
        {
            return string.Format("WmiSettings->TargetIP:{0}", TargetIP);
        }

        public WmiSettings CloneWithDifferentIp(IPAddress ip)
        {
            if(ip == null)
            {
                throw new ArgumentNullException("ip");
            }

            // The given address object is stored as is, not copied.
            return new WmiSettings
                {
                    TargetIP = ip
                };
        }

        public override object Clone()
        {
            // Rebuilds the address from its bytes so the clone holds its own IPAddress object.
            return new WmiSettings
                {
                    TargetIP = new IPAddress(TargetIP.GetAddressBytes())
                };
        }
    }
}
