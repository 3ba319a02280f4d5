using ValteMex.Logging;
using ValteMex.Orion.Core.SharedCredentials;
using ValteMex.Orion.Core.SharedCredentials.Credentials;
using ValteMex.Orion.Common;
using ValteMex.Orion.Pollers.Framework;

namespace ValteMex.Orion.Pollers.Framework
{
    /// <summary>
    /// Cancellation is cooperative. Cancel only raises a flag, and a derived DoInventory has to
    /// check CancelPending to stop its own work.
    /// </summary>
    public abstract class InventoryBase : IInventory
    {
        /// <summary>
        /// Shared Log instance
        /// </summary>
        static protected readonly Log log = new Log();

        /// <summary>
        /// Flag indicating this poller instance was requested to cancel the inventory.
        /// </summary>
        private volatile bool cancelPending = false;

		/// <summary>
		/// Gets flag indicating this poller instance was requested to cancel the inventory.
		/// </summary>
		public bool CancelPending
        {
            get { return cancelPending; }
            private set { cancelPending = value; }
        }

        /// <summary>
        /// The method to create instance of appropriate, derived <see cref="InventoryResultBase"/> instance
        /// for particular inventory poller.
        /// </summary>
        /// <returns></returns>
        protected abstract InventoryResultBase CreateResultInstance();

		/// <summary>
		/// Performs inventory
		/// </summary>
		/// <param name="globalSettings">A reference to global settings.</param>
		/// <param name="nodeSettings">A reference to node settings.</param>
		/// <param name="inventorySettings">A reference to poller settings.</param>
		/// <param name="credentials">A reference to credential set.</param>
		/// <returns></returns>
        public abstract InventoryResultBase DoInventory(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, InventorySettingsBase inventorySettings, Credential credentials);

        /// <summary>
        /// Cancels the inventory
        /// </summary>
        public virtual void Cancel()
        {
            // The field is volatile, so a Cancel issued from another thread is seen by the running
            // inventory without locking. Nothing in this class clears the flag, so a cancelled
            // instance stays cancelled.
            CancelPending = true;
        }
    }
}
