using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework
{
    /// <summary>
    /// Class for simple poller inventory result. Containst IsSupported property.
    /// </summary>
    [Serializable]
    [DataContract(Name = "InventoryPollerResult", Namespace = "http://schemas.valtemex.com/2008/Orion")]
    public class InventoryPollerResult : InventoryResultBase
    {
        /// <summary>
        /// SupportedResult and NotSupportedResult are shared, settable static instances. Changing
        /// either one affects every caller that uses it.
        /// </summary>
        public InventoryPollerResult()
        {
            // Applies only to constructed instances. DataContractSerializer does not run
            // constructors, so a missing IsSupported member deserializes to false.
            IsSupported = false;
        }

        #region Prepared result values
        /// <summary>
        /// Success result with IsSupported == true
        /// </summary>
        public static readonly InventoryPollerResult SupportedResult = new InventoryPollerResult { IsSupported = true, Outcome = ResultState.Success };
        /// <summary>
        /// Success result with IsSupported == false
        /// </summary>
        public static readonly InventoryPollerResult NotSupportedResult = new InventoryPollerResult { IsSupported = false, Outcome = ResultState.Success };
        #endregion

		/// <summary>
		/// Flag indicating if poller is supported or not.
		/// </summary>
		[DataMember]
        public bool IsSupported { get; set; }
    }
}
