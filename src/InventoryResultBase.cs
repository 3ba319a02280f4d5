using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework
{
	/// <summary>
	/// Base class for all inventory results. Contains Outcome and Error properties.
	/// </summary>
	[Serializable]
	[DataContract(Name = "InventoryResultBase", Namespace = "http://schemas.valtemex.com/2008/Orion")]
	public abstract class InventoryResultBase
	{
		/// <summary>
		/// Outcome stays Unknown until a poller sets it, so an unfilled result can be told apart
		/// from success or failure.
		/// </summary>
		public InventoryResultBase()
		{
			Outcome = ResultState.Unknown;
			// A null Error is left out of serialized data because EmitDefaultValue is off.
			Error = null;
		}

		/// <summary>
		/// Result of the operation.
		/// </summary>
		[DataMember]
		public ResultState Outcome { get; set; }
		/// <summary>
		/// Information about the error. Null if the operation is successfull.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public ResultError Error { get; set; }
	}
}
