/*
 * Per-node SNMP target settings: address, agent port, protocol version and inter-query delay. They
 * are serialized as a data contract, and two clone methods produce either the same target or the
 * same options with another address.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using ValteMex.Orion.Core.Models.Credentials;

namespace ValteMex.Orion.Pollers.Framework.SNMP
{
	[Serializable]
	[DataContract(Name = "SnmpSettings", Namespace = @"http://schemas.vendor.example/2008/Orion")]
	public class SnmpSettings : SettingsBase
	{
		/// <summary>
		/// Not serialized itself; it travels as the string member "IP" below, which parses it back
		/// on deserialization.
		/// </summary>
		public IPAddress TargetIP { get; set; }

		//SNMP Settings included in responses broken
		[DataMember(Name = "IP")]
		private string TargetIPStr
		{
			get { return TargetIP.ToString(); }
			set { TargetIP = IPAddress.Parse(value); }
		}

		[DataMember]
		public int AgentPort { get; set; }

		[DataMember]
		public SNMPVersion ProtocolVersion { get; set; }

		[DataMember]
		public int InterQueryDelayMs { get; set; }

		public SnmpSettings() {
			TargetIP = IPAddress.Any;
			AgentPort = 161;
			ProtocolVersion = SNMPVersion.SNMP2c;
			InterQueryDelayMs = 0;
		}

		/// <summary>
		/// Copies port, version and delay but stores the given IPAddress instance itself. Clone, by
		/// contrast, builds a new address from the bytes.
		/// </summary>
		public SnmpSettings CloneWithDifferentIp(IPAddress ip)
		{
			if (ip == null)
				throw new ArgumentNullException("ip");

			var result = new SnmpSettings();
			result.AgentPort = AgentPort;
			result.ProtocolVersion = ProtocolVersion;
			result.TargetIP = ip;
			result.InterQueryDelayMs = InterQueryDelayMs;
			return result;
		}

		public override object Clone()
		{
			var result = new SnmpSettings();
			result.AgentPort = AgentPort;
			result.ProtocolVersion = ProtocolVersion;
			result.TargetIP = new IPAddress(TargetIP.GetAddressBytes());
			result.InterQueryDelayMs = InterQueryDelayMs;
			return result;                        
		}

		//For backward compatibility set it to 0 to stop using the value
		[OnDeserialized]
		public void OnDeserializing(StreamingContext context)
		{
			// Runs after deserialization and forces the delay to 0 whatever value was stored, so a
			// deserialized instance never carries a delay.
			InterQueryDelayMs = 0;
		}
	}
}
