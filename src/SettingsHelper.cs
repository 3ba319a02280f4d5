/*
 * Turns the loosely typed settings and credential arguments a poller receives into the concrete
 * types it needs. Each of the five methods follows one rule: a null argument throws
 * ArgumentNullException naming the parameter, and an object that is neither the requested type nor
 * derived from it throws InvalidCastException naming both the actual and the required full type
 * names. Otherwise the same object comes back, typed.
 */
using System;
using ValteMex.Orion.Core;
using ValteMex.Orion.Core.SharedCredentials;
using ValteMex.Orion.Core.SharedCredentials.Credentials;

namespace ValteMex.Orion.Pollers.Framework
{
    public static class SettingsHelper
    {
        public static TGlobals ValidateGlobalSettings<TGlobals>(GlobalSettingsBase globalSettings) where TGlobals : GlobalSettingsBase
        {
            if (globalSettings == null)
            {
                throw new ArgumentNullException("globalSettings");
            }
            // The as cast yields null instead of throwing, which lets the message name both types;
            // e.g. passing an SnmpGlobalSettings where WmiGlobalSettings is required reports each
            // full name.
            var globals = globalSettings as TGlobals;
            if (globals == null)
            {
                throw new InvalidCastException(string.Format("Not supported global settings type {0} detected (requires {1})",
                                                    globalSettings.GetType().FullName, typeof(TGlobals).FullName));
            }
            return globals;
        }

        public static TSettings ValidateSettings<TSettings>(SettingsBase nodeSettings) where TSettings : SettingsBase
        {
            if (nodeSettings == null)
            {
                throw new ArgumentNullException("nodeSettings");
            }
            var settings = nodeSettings as TSettings;
            if (settings == null)
            {
                throw new InvalidCastException(string.Format("Not supported node settings type {0} detected (requires {1})",
                                                    nodeSettings.GetType().FullName, typeof(TSettings).FullName));
            }
            return settings;
        }

        /// <summary>
        /// Poller settings are checked the same way, so a null throws here even though
        /// PollerSettingsBase carries no data of its own.
        /// </summary>
        public static TPollerSettings ValidatePollerSettings<TPollerSettings>(PollerSettingsBase pollerSettings) where TPollerSettings : PollerSettingsBase
        {
            if (pollerSettings == null)
            {
                throw new ArgumentNullException("pollerSettings");
            }
            var settings = pollerSettings as TPollerSettings;
            if (settings == null)
            {
                throw new InvalidCastException(string.Format("Not supported poller settings type {0} detected (requires {1})",
                                                    pollerSettings.GetType().FullName, typeof(TPollerSettings).FullName));
            }
            return settings;
        }

        public static TInventorySettings ValidateInventorySettings<TInventorySettings>(InventorySettingsBase inventorySettings) where TInventorySettings : InventorySettingsBase
        {
            if (inventorySettings == null)
            {
                throw new ArgumentNullException("inventorySettings");
            }
            var settings = inventorySettings as TInventorySettings;
            if (settings == null)
            {
                throw new InvalidCastException(string.Format("Not supported inventory settings type {0} detected (requires {1})",
                                                    inventorySettings.GetType().FullName, typeof(TInventorySettings).FullName));
            }
            return settings;
        }

        /// <summary>
        /// WmiPollerBase asks for UsernamePasswordCredential here, so any other credential kind
        /// fails before a WMI poll starts.
        /// </summary>
        public static TCredentials ValidateCredentials<TCredentials>(Credential credentials) where TCredentials : Credential
        {
            if (credentials == null)
            {
                throw new ArgumentNullException("credentials");
            }
            var result = credentials as TCredentials;
            if (result == null)
            {
                throw new InvalidCastException(string.Format("Not supported credentials type {0} detected (requires {1})",
                                                    credentials.GetType().FullName, typeof(TCredentials).FullName));
            }
            return result;
        }
    }
}
