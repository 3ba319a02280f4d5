/*
 * Abstract data-contract root for per-node settings; it registers the WMI, ICMP and SNMP
 * subclasses as known types and makes every subclass supply its own Clone.
 */
using System;
using System.Runtime.Serialization;
using ValteMex.Orion.Pollers.Framework.ICMP;
using ValteMex.Orion.Pollers.Framework.SNMP;
using ValteMex.Orion.Pollers.Framework.WMI;

namespace ValteMex.Orion.Pollers.Framework
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.valtemex.com/2008/Orion", Name = "SettingsBase")]
    [KnownType(typeof(WmiSettings))]
    [KnownType(typeof(IcmpSettings))]
    [KnownType(typeof(SnmpSettings))]
    public abstract class SettingsBase : ICloneable
    {
        public abstract object Clone();
    }
}
