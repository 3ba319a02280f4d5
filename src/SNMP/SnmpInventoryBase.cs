/*
 * Base for SNMP inventory jobs. The public DoInventory validates and stores the global settings,
 * node settings and credentials, then hands control to the derived class's abstract DoInventory.
 * Derived code queries the device through the public wrapper methods, which pass the three stored
 * values to SnmpHelper on every call, so those wrappers work only after the public entry point has
 * stored them. An SnmpResponseException thrown during the inventory becomes a Failed result with
 * the response's error number and message instead of propagating.
 */
using System.Collections.Generic;
using ValteMex.Logging;
using ValteMex.Net.SNMP;
using ValteMex.Orion.Core.Models.Credentials;
using ValteMex.Orion.Core.SharedCredentials;
using ValteMex.Orion.Core.Common;

namespace ValteMex.Orion.Pollers.Framework.SNMP
{
    public abstract class SnmpInventoryBase : InventoryBase
    {
        public override InventoryResultBase DoInventory(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, InventorySettingsBase inventorySettings, Credential credentials)
        {
            // Validation runs before the try block, so any exception it throws reaches the caller
            // instead of becoming a failed result.
            this.Globals = SettingsHelper.ValidateGlobalSettings<SnmpGlobalSettings>(globalSettings);
            this.Settings = SettingsHelper.ValidateSettings<SnmpSettings>(nodeSettings);
            this.Credentials = SettingsHelper.ValidateCredentials<SnmpCredentials>(credentials);

            try
            {
                return DoInventory(inventorySettings);
            }
            catch(SnmpResponseException ex)
            {
                // Only SNMP response errors are turned into a result here; any other exception
                // from the derived inventory propagates unchanged.
                var result = CreateResultInstance();
                result.Outcome = ResultState.Failed;
                result.Error = new ResultError(ex.ErrorNumber, ex.Message);
                return result;
            }
        }

        protected abstract InventoryResultBase DoInventory(InventorySettingsBase inventorySettings);

        #region Properties Used By Inherited Methods Only
        /// <summary>
        /// Each DoInventory call overwrites these three properties, so the helper methods always
        /// use the settings and credentials of the most recent call.
        /// </summary>
        protected SnmpGlobalSettings Globals { get; set; }
        protected SnmpSettings Settings { get; set; }
        protected SnmpCredentials Credentials { get; set; }
        #endregion

        #region Globals SNMP Access for inventory
        public ISnmpManager Manager => SnmpHelper.Manager;
        public string SecureString(string text)
        {
            // Reads Globals, so calling this before DoInventory has stored settings throws a
            // NullReferenceException; when the check is disabled the text comes back unchanged.
            if (this.Globals.VulnerabilityCheckDisabled)
                return text;
            return VulnerabilityHelper.GetSafeText(text);
        }
        public SNMPRequest CreateRequest()
        {
            return SnmpHelper.GetRequest(Globals, Settings, Credentials);
        }
        public COID GetOid(string oid)
        {
            return SnmpHelper.GetOid(oid, Globals, Settings, Credentials);
        }
        public List<COID> GetOids(List<string> oids)
        {
            return SnmpHelper.GetOids(oids, Globals, Settings, Credentials);
        }
        public List<COID> GetNextOids(List<string> oids)
        {
            return SnmpHelper.GetNextOids(oids, Globals, Settings, Credentials);
        }
        public List<COID> TryGetOids(List<string> oids)
        {
            return SnmpHelper.TryGetOids(oids, Globals, Settings, Credentials);
        }
        public List<COID> GetSubTree(string oid)
        {
            return SnmpHelper.GetSubTree(oid, Globals, Settings, Credentials);
        }
        public List<COID> GetSubTreeGetNext(string oid)
        {
            return SnmpHelper.GetSubTreeGetNext(oid, Globals, Settings, Credentials);
        }
        public List<COID> GetSubTreeBulk(string oid)
        {
            return SnmpHelper.GetSubTreeBulk(oid, Globals, Settings, Credentials);
        }
        public COID[][] GetTable(IEnumerable<string> columnOIDs)
        {
            return SnmpHelper.GetTable(columnOIDs, Globals, Settings, Credentials);
        }
        #endregion
    }

}
