/*
 * Inventory result that lists supported poller types by name. The list starts empty, so a new
 * instance can be added to without a null check.
 */
using System;
using System.Collections.Generic;
using ValteMex.Net.SNMP;
using ValteMex.Orion.Common;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework
{
    [Serializable]
    [DataContract(Name = "InventoryPollersResult", Namespace = "http://schemas.valtemex.com/2008/Orion")]
    public class InventoryPollersResult : InventoryResultBase
    {
        public InventoryPollersResult()
        {
            PollerTypes = new List<string>();
        }

		/// <summary>
		/// List of SupportedPollers
		/// </summary>
		[DataMember]
		public List<string> PollerTypes { get; set; }
    }
}
