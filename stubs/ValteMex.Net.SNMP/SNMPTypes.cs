// Stand-in for the maker's ValteMex.Net.SNMP library: the request, response and value types that the framework uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ValteMex.Net.SNMP
{
	public enum SNMPQueryType
	{
		Get,
		Getnext,
		Bulk
	}

	public enum SNMPValueType
	{
		SNMPNull,
		SNMPInteger,
		SNMPOctetString,
		SNMPObjectIdentifier,
		SNMPIpAddress,
		SNMPCounter32,
		SNMPGauge32,
		SNMPTimeTicks,
		SNMPCounter64,
		SNMPNoSuchObject,
		SNMPNoSuchInstance,
		SNMPEndOfMibView,
		EXCEPTION,
		NOSUCHOBJECT = SNMPNoSuchObject,
		NOSUCHINSTANCE = SNMPNoSuchInstance,
		ENDOFMIB = SNMPEndOfMibView
	}

	public enum SNMPAuth
	{
		None = 0,
		MD5 = 1,
		SHA = 2
	}

	public enum SNMPPriv
	{
		None = 0,
		DES = 1,
		AES = 2
	}

	/// <summary>
	/// One variable binding: the OID and its value.
	/// </summary>
	public class COID
	{
		public string OID { get; set; }
		public SNMPValueType ValueType { get; set; }
		public string Value { get; set; }
		public decimal NumberValue { get; set; }
		public string HexValue { get; set; }
	}

	public class COIDCollection : List<COID>
	{
		public void Add(string oid)
		{
			Add(new COID { OID = oid });
		}
	}

	public class CV3SessionHandle
	{
		public string Username { get; set; }
		public string ContextName { get; set; }
		public SNMPAuth AuthType { get; set; }
		public string AuthPassword { get; set; }
		public string AuthKey { get; set; }
		public SNMPPriv EncryptionType { get; set; }
		public string EncryptionPassword { get; set; }
		public string EncryptionKey { get; set; }
	}

	public abstract class SNMPRequestBase
	{
		protected SNMPRequestBase()
		{
			OIDs = new COIDCollection();
		}

		public IPAddress IP { get; set; }
		public int SNMPVersion { get; set; }
		public SNMPQueryType QueryType { get; set; }
		public TimeSpan Timeout { get; set; }
		public uint ErrorNumber { get; set; }
		public int SNMPErrorStatus { get; set; }
		public int SNMPErrorIndex { get; set; }
		public COIDCollection OIDs { get; protected set; }
	}

	public class SNMPRequest : SNMPRequestBase
	{
		public SNMPRequest(bool measureDuration)
		{
			MeasureDuration = measureDuration;
		}

		public bool MeasureDuration { get; private set; }
		public int TargetPort { get; set; }
		public int Retries { get; set; }
		public int MaxReps { get; set; }
		public string Community { get; set; }
		public CV3SessionHandle SessionHandle { get; set; }

		public SNMPRequest Clone()
		{
			var clone = (SNMPRequest)MemberwiseClone();
			clone.OIDs = new COIDCollection();
			clone.OIDs.AddRange(OIDs);
			return clone;
		}
	}

	public class SNMPResponse : SNMPRequestBase
	{
		public TimeSpan Duration { get; set; }
		public string ErrorDescription { get; set; }
	}

	public static class SNMPHelper
	{
		/// <summary>
		/// Compares two OIDs component by component as numbers; a leading or trailing dot is ignored.
		/// </summary>
		public static int CompareOIDs(string oid1, string oid2)
		{
			uint[] left = Split(oid1);
			uint[] right = Split(oid2);
			for (int i = 0; i < left.Length && i < right.Length; i++)
			{
				if (left[i] != right[i])
					return left[i].CompareTo(right[i]);
			}
			return left.Length.CompareTo(right.Length);
		}

		private static uint[] Split(string oid)
		{
			return oid.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray();
		}
	}
}
