// Stand-in for the maker's ValteMex.Orion.Core models and helpers that the framework names.
using System;
using System.Net;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Core.Models.Enums
{
	public enum WmiConnectionRationMode
	{
		Undefined = 0,
		Dynamic = 1
	}
}

namespace ValteMex.Orion.Core.Common.Models
{
	[Serializable]
	[DataContract(Name = "PollerAssignment", Namespace = "http://schemas.valtemex.com/2008/Orion")]
	public class PollerAssignment
	{
		[DataMember]
		public string PollerType { get; set; }

		[DataMember]
		public string NetObjectType { get; set; }

		[DataMember]
		public int NetObjectID { get; set; }
	}

	public class Node
	{
	}
}

namespace ValteMex.Orion.Core.Common
{
	public static class VulnerabilityHelper
	{
		public static string GetSafeText(string text)
		{
			return WebUtility.HtmlEncode(text);
		}
	}
}
