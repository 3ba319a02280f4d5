/*
 * Serializable data-contract settings object that adds one poller settings member, null until
 * assigned, to the inventory settings base.
 */
using System;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework
{
	[Serializable]
	[DataContract(Name = "InventoryPollerSettings", Namespace = "http://schemas.valtemex.com/2008/Orion")]
	public class InventoryPollerSettings : InventorySettingsBase
	{
		[DataMember]
		public PollerSettingsBase PollerSettings { get; set; }

		public InventoryPollerSettings()
		{
			PollerSettings = null;
		}
	}
}
