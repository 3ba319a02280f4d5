using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace ValteMex.Orion.Pollers.Framework
{
    /// <summary>
    /// Base class for all inventory settings.
    /// </summary>
    [Serializable]
    [DataContract(Name = "InventorySettingsBase", Namespace = "http://schemas.valtemex.com/2008/Orion")]
    public class InventorySettingsBase
    {
    }
}
