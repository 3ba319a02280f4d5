/*
 * Global SNMP request options, namely timeout, retries and maximum replies, plus a flag to disable
 * the vulnerability check, all serialized as a data contract with defaults set in the constructor.
 */
using System;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework.SNMP
{
	[Serializable]
	[DataContract(Name = "SnmpGlobalSettings", Namespace = @"http://schemas.vendor.example/2008/Orion")]
	public class SnmpGlobalSettings : GlobalSettingsBase
	{
		public const int SNMP_MAX_REPLIES   = 5;
		public const int SNMP_TIMEOUT       = 2500;
		public const int SNMP_RETRIES       = 2;

		[DataMember]
		public int RequestTimeout { get; set; }

		[DataMember]
		public int RequestRetries { get; set; }
		
		[DataMember]
		public int MaxReplies { get; set; }

		/// <summary>
		/// The data-contract serializer does not run the constructor, so a member missing from the
		/// input keeps its type default, such as false here or 0 for the ints, and not the
		/// constants above.
		/// </summary>
		[DataMember(IsRequired=false, EmitDefaultValue=true)]
		public bool VulnerabilityCheckDisabled { get; set; }

		public SnmpGlobalSettings()
		{
			RequestTimeout = SNMP_TIMEOUT;
			RequestRetries = SNMP_RETRIES;
			MaxReplies = SNMP_MAX_REPLIES;
			VulnerabilityCheckDisabled = false;
		}
	}
}
