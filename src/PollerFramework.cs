using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using ValteMex.Orion.Core.SharedCredentials;
using ValteMex.Orion.Core.Common.Models;

namespace ValteMex.Orion.Pollers.Framework
{
    #region LegacyPollers
    /// <summary>
    /// Unknown is listed first, so it has the value zero and is what an unset ResultState holds.
    /// </summary>
    [Serializable]
    public enum ResultState
    {
        /// <summary>
        /// The EnumMember values are the names written by data contract serialization; keep them
        /// unchanged even if a member is renamed, or stored and exchanged results stop matching.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "Unknown")]
        Unknown,
        [System.Runtime.Serialization.EnumMember(Value = "Success")]
        Success,
        [System.Runtime.Serialization.EnumMember(Value = "Failed")]
        Failed,
        [System.Runtime.Serialization.EnumMember(Value = "Canceled")]
        Canceled
    }

    /// <summary>
    /// A service that can be used to resolve IP addresses from names and vice versa.
    /// </summary>
    public interface IAddressResolutionService
    {
        /// <summary>
        /// Resolves the specified hostname to an IP address.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="currentIP">The current IP address.</param>
        /// <param name="preferedAddressType">Preferred type of address to resolve.</param>
        /// <returns>Resolved IP address.</returns>
        System.Net.IPAddress LookupAddress(string hostname, System.Net.IPAddress currentIP, int preferedAddressType);

        /// <summary>
        /// Resolves the specified IP address to a name.
        /// </summary>
        /// <param name="ipAddress">The IP address.</param>
        /// <param name="currentHostName">The current hostname.</param>
        /// <param name="useNetBios">Use NetBIOS for the resolution.</param>
        /// <returns>Resolved name of the specified IP address.</returns>
        string LookupName(System.Net.IPAddress ipAddress, string currentHostName, bool useNetBios);
    }



    /// <summary>
    /// Poller progress reporting service can be used by individual pollers to give an
    /// indication of progress to the polling engine.
    /// </summary>
    public interface IPollerProgressService
    {
        /// <summary>
        /// Indicate some sort of progress or hint for the polling engine.
        /// </summary>
        /// <param name="progress"></param>
        void UpdateProgress(PollerResultBase progress);
    }

    /// <summary>
    /// A stateful container for poller implementations needing to persist small amounts of
    /// arbitrary information between poll cycles.  The container only provides input and
    /// output stream interfaces.
    /// </summary>
    public interface IPollerStateService
    {
        /// <summary>
        /// Open the existing read-only data written during the last poll cycle.
        /// </summary>
        Stream OpenRead();

        /// <summary>
        /// Open the existing read/write data written during the last poll cycle.
        /// </summary>
        Stream OpenWrite();

        /// <summary>
        /// Destroy any existing poller state.
        /// </summary>
        void Clear();
    }
    
    /// <summary>
    /// Creates objects and looks up their types from a string identifier; GetObjectTypes lists the
    /// types it knows.
    /// </summary>
    public interface IObjectTypeFactory
    {
        object CreateObjectInstance(string typeIdentifier);
        System.Type GetObjectTypeByName(string typeIdentifier);
        IEnumerable<System.Type> GetObjectTypes();
    }

    /// <summary>
    /// Resolves a string identifier to a type without creating an instance.
    /// </summary>
    public interface IObjectTypeProvider
    {
        System.Type LookupType(string typeIdentifier);
        IEnumerable<System.Type> GetObjectTypes();
    }

    #endregion

    /// <summary>
    /// Contract for a single poller: each DoPoll call returns one PollerResultBase for the given
    /// settings and credentials.
    /// </summary>
    public interface IPoller
    {
        /// <summary>
        /// Do poll
        /// </summary>
        /// <param name="globalSettings">Global settings</param>
        /// <param name="nodeSettings">Makes SettingsBase available</param>
        /// <param name="pollerSettings">Settings of the poller</param>
        /// <param name="credentials">Credential SNMP, WMI etc.</param>
        /// <returns><see cref="PollerResultBase"/>Results are return in PollerResultBase, concrete implementation</returns>
        PollerResultBase DoPoll(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, PollerSettingsBase pollerSettings, Credential credentials);

        /// <summary>
        /// Method call if Polling Job is terminated.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Description of poller artifact.
        /// </summary>
        PollerDescription Description { get; }
    }

    /// <summary>
    /// Performs inventory work on a polling job.
    /// </summary>
    public interface IInventory
    {
        /// <summary>
        /// Do inventory.
        /// </summary>
        /// <param name="globalSettings">Global settings</param>
        /// <param name="nodeSettings">Makes SettingsBase available</param>
        /// <param name="inventorySettings">Specifies what to inventorize</param>
        /// <param name="credentials">Credential to use</param>
        /// <returns>An implementation of <see cref="InventoryResultBase"/>Result of inventory job</returns>
        InventoryResultBase DoInventory(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, InventorySettingsBase inventorySettings, Credential credentials);
    }

    /// <summary>
    /// Reports how many elements an inventory run has found so far.
    /// </summary>
    public interface IInventoryProgress
    {
        int DiscoveredElements { get; }
    }

    /// <summary>
    /// Background inventory for one node; ProcessResults takes an InventoryResultBase together with
    /// the node, such as one returned by DoInventory.
    /// </summary>
    public interface IBackgroundInventoryPlugin
    {
        string FlagName { get; }
        InventoryResultBase DoInventory(GlobalSettingsBase setting, Credential credential, Node node);
        bool ProcessResults(InventoryResultBase result, Node node);
    }

    /// <summary>
    /// CreatePoller and GetPollerTypeByName take one type name, while CreatePollers takes a pattern
    /// and can return any number of pollers, including none.
    /// </summary>
    public interface IPollerFactory
    {
        IPoller CreatePoller(string polerType);
        System.Type GetPollerTypeByName(string pollerType);
        IEnumerable<IPoller> CreatePollers(string pollerTypeRegex);
    }

    /// <summary>
    /// Lets a poller obtain services from the supplied IServiceProvider.
    /// </summary>
    public interface IPollerInit
    {
        void Initialize(IServiceProvider provider);
    }

    /// <summary>
    /// Adds a DoPoll that handles several poller settings in one call and returns a list of
    /// results; implementers still have to provide the single-settings DoPoll inherited from
    /// IPoller.
    /// </summary>
    public interface IPollerGrouped : IPoller
    {
        IList<PollerResultBase> DoPoll(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, IEnumerable<PollerSettingsBase> pollerSettings, Credential credentials);
    }
}
