// Stand-in for the maker's ValteMex.Orion.Core credential models: the credential types that the pollers receive.
using System;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Core.SharedCredentials
{
	[Serializable]
	[DataContract]
	public abstract class Credential
	{
	}
}

namespace ValteMex.Orion.Core.SharedCredentials.Credentials
{
	[Serializable]
	[DataContract]
	public class UsernamePasswordCredential : Credential
	{
		[DataMember]
		public string Username { get; set; }

		[DataMember]
		public string Password { get; set; }
	}
}

namespace ValteMex.Orion.Core.Models.Credentials
{
	using ValteMex.Orion.Core.SharedCredentials;

	public enum SNMPVersion
	{
		None = 0,
		SNMP1 = 1,
		SNMP2c = 2,
		SNMP3 = 3
	}

	// same values as ValteMex.Net.SNMP.SNMPAuth
	public enum SNMPv3AuthType
	{
		None = 0,
		MD5 = 1,
		SHA1 = 2
	}

	// same values as ValteMex.Net.SNMP.SNMPPriv
	public enum SNMPv3PrivacyType
	{
		None = 0,
		DES56 = 1,
		AES128 = 2
	}

	[Serializable]
	[DataContract]
	public abstract class SnmpCredentials : Credential
	{
	}

	[Serializable]
	[DataContract]
	public class SnmpCredentialsV2 : SnmpCredentials
	{
		[DataMember]
		public string Community { get; set; }
	}

	[Serializable]
	[DataContract]
	public class SnmpCredentialsV3 : SnmpCredentials
	{
		[DataMember]
		public string UserName { get; set; }

		[DataMember]
		public string Context { get; set; }

		[DataMember]
		public SNMPv3AuthType AuthenticationType { get; set; }

		[DataMember]
		public string AuthenticationPassword { get; set; }

		[DataMember]
		public bool AuthenticationKeyIsPassword { get; set; }

		[DataMember]
		public SNMPv3PrivacyType PrivacyType { get; set; }

		[DataMember]
		public string PrivacyPassword { get; set; }

		[DataMember]
		public bool PrivacyKeyIsPassword { get; set; }
	}
}
