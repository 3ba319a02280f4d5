/*
 * Holds the ICMP options that every echo call shares: the payload bytes, the timeout and the retry
 * count. They are serialized as a data contract, and the constructor fills each one with its
 * default so a new instance can be used as is.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework.ICMP
{
	[Serializable]
	[DataContract(Name = "IcmpGlobalSettings", Namespace = @"http://schemas.vendor.example/2008/Orion")]
	public class IcmpGlobalSettings : GlobalSettingsBase
	{
		public const int DefaultIcmpTimeout = 2500;
		public const string DefaultIcmpPayload = "ValteMex Status Query";
		/// <summary>
		/// The retry count adds attempts after the first one, so the default of 1 allows at most
		/// two echoes per call in IcmpHelper's retry loop.
		/// </summary>
		public const int DefaultIcmpRetries = 1;

		[DataMember]
		public byte[] IcmpPayload { get; set; }
		
		[DataMember]
		public int Timeout { get; set; }

		[DataMember]
		public int ResponseTimeRetryCount { get; set; }

		public IcmpGlobalSettings()
		{
			IcmpPayload = System.Text.Encoding.ASCII.GetBytes(DefaultIcmpPayload);
			Timeout = DefaultIcmpTimeout;
			ResponseTimeRetryCount = DefaultIcmpRetries;
		}
	}
}
