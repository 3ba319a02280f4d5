/*
 * Empty abstract data-contract root for poller-specific settings, with no known types registered
 * here.
 */
using System;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.valtemex.com/2008/Orion", Name = "PollerSettingsBase")]
    public abstract class PollerSettingsBase
    {
        protected PollerSettingsBase()
        {
        }
    }
}
