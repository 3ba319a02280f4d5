/*
 * Abstract base for WMI inventories. The public DoInventory validates global settings, node
 * settings and username/password credentials, stores them, and runs the derived DoInventory. WMI
 * exceptions become Failed results built through CreateFailedResult with the exception's error
 * number; other exceptions propagate to the caller. CreateWmiRequest builds requests from the
 * stored state, so it depends on DoInventory having set it.
 */
using System;
using System.Management;
using ValteMex.Logging;
using ValteMex.Net.WMI;
using ValteMex.Orion.Core.SharedCredentials;
using ValteMex.Orion.Core.SharedCredentials.Credentials;
using ValteMex.Net.ICMP;
using ValteMex.Orion.Common;
using ValteMex.Orion.Pollers.Framework;

namespace ValteMex.Orion.Pollers.Framework.WMI
{
    public abstract class WmiInventoryBase : InventoryBase
    {
        #region Properties

        /// <summary>
        /// Gets default WMI manager object
        /// </summary>
        /// <returns></returns>
        public IWmiManager Manager
        {
            get { return WmiHelper.Manager; }
        }

        /// <summary>
        /// Globals
        /// </summary>
	    protected WmiGlobalSettings Globals { get; set; }
        /// <summary>
        /// Settings
        /// </summary>
        protected WmiSettings Settings { get; set; }
        /// <summary>
        /// Credentials
        /// </summary>
        protected UsernamePasswordCredential Credentials { get; set; }

        #endregion


        /// <summary>
        /// Validation runs outside the try block, so its exceptions reach the caller unchanged.
        /// </summary>
        public override InventoryResultBase DoInventory(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, InventorySettingsBase inventorySettings, Credential credentials)
        {
            Globals = SettingsHelper.ValidateGlobalSettings<WmiGlobalSettings>(globalSettings);
            Settings = SettingsHelper.ValidateSettings<WmiSettings>(nodeSettings);
            Credentials = SettingsHelper.ValidateCredentials<UsernamePasswordCredential>(credentials);

            try
            {
                return DoInventory(inventorySettings);
            }
            catch (WmiHostNotRespondingException ex)
            {
                // A host that does not respond is logged only at debug level. The returned Failed
                // result has the same form as for other WMI errors.
                if (log.IsDebugEnabled)
                    log.DebugFormat("WMI Inventory {0} on {1} failed: {2}", GetType().Name, Settings.TargetIP, ex.Message);

                return CreateFailedResult(ex.ErrorNumber, ex.Message);
            }
            catch (WmiExceptionBase ex)
            {
                // Other WMI errors are logged at error level before being turned into a Failed
                // result.
                if (log.IsErrorEnabled)
                    log.ErrorFormat("WMI Inventory {0} on {1} failed: {2}", GetType().Name, Settings.TargetIP, ex.Message);

                return CreateFailedResult(ex.ErrorNumber, ex.Message);
            }
        }

        /// <summary>
        /// This runs after Globals, Settings and Credentials are stored, and any exception not
        /// derived from the WMI types escapes the public DoInventory.
        /// </summary>
        protected abstract InventoryResultBase DoInventory(InventorySettingsBase inventorySettings);

        /// <summary>
        /// Creates WMI request
        /// </summary>
        /// <param name="query">Object query to be performed</param>
        /// <returns>WmiRequest object</returns>
        protected WmiRequest CreateWmiRequest(ObjectQuery query)
        {
            return WmiHelper.CreateWmiRequest(query, Globals, Settings, Credentials);
        }

        /// <summary>
        /// Returns InventoryResultBase with Failed result and error information in Error
        /// </summary>
        protected InventoryResultBase CreateFailedResult(uint errorNumber, string errorMessage)
        {
            // CreateResultInstance keeps the failure in the concrete result type of the derived
            // inventory, so callers can cast it as they would a success.
            var result = CreateResultInstance();
            result.Error = new ResultError(errorNumber, errorMessage);
            result.Outcome = ResultState.Failed;
            return result;
        }
    }
}
