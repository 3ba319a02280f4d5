/*
 * Pairs a poller assignment with its settings and a setting id, and converts the whole object to
 * and from XML through ContractSerializer. A new instance has no assignment or settings, and
 * SettingID is -1.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using ValteMex.Logging;
using ValteMex.Orion.Common;
using ValteMex.Orion.Core.Common.Models;

namespace ValteMex.Orion.Pollers.Framework
{
    /// <summary>
    /// Container for poller configuration (assignment, settings).
    /// </summary>
	[Serializable]
	[DataContract(Name = "PollerConfiguration", Namespace = "http://schemas.valtemex.com/2008/Orion")]
    public class PollerConfiguration
    {
        public PollerConfiguration()
        {
            Assignment = null;
            Settings = null;
            SettingID = -1;
        }

        [DataMember]
        public PollerAssignment Assignment { get; set; }
        [DataMember]
        public PollerSettingsBase Settings { get; set; }
        [DataMember]
        public int SettingID { get; set; }

        public string ToXmlString()
        {
            return ContractSerializer.ToXmlString(this);
        }

        /// <summary>
        /// This is the inverse of ToXmlString and returns a new instance built from the XML text.
        /// </summary>
        public static PollerConfiguration FromXmlString(string xml)
        {
            return ContractSerializer.FromXmlString<PollerConfiguration>(xml);
        }
    }
}
