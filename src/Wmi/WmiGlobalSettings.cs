/*
 * Serializable global WMI options: impersonation level, connection rationing, retries, an RDNS
 * switch and a process-kill switch tied to an error threshold. Public constants hold the default
 * values, and the constructor applies some of them. ToString writes every option as
 * comma-separated name:value pairs for logging.
 */
using System;
using System.Management;
using System.Runtime.Serialization;
using ValteMex.Orion.Core.Models.Enums;

namespace ValteMex.Orion.Pollers.Framework.WMI
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.valtemex.com/2008/Orion", Name = "WmiGlobalSettings")]
    public class WmiGlobalSettings : GlobalSettingsBase
    {
        public const ImpersonationLevel WMI_Default_ImpersonationLevel = ImpersonationLevel.Default;
        /// <summary>
        /// Not applied by the constructor, which sets ConnectionRationMode to Undefined instead.
        /// </summary>
        public const WmiConnectionRationMode WMI_Default_ConnectionRationMode = WmiConnectionRationMode.Dynamic;
        /// <summary>
        /// Equals 0, the int default that MaxRationedConnections already has without being
        /// assigned.
        /// </summary>
        public const int WMI_Default_MaxRationedConnections = 0;
        public const bool WMI_Default_KillProcessExcessiveError = true;
        public const int WMI_Default_ExcessiveErrorThreshhold = 50;
        /// <summary>
        /// The retry values and the RDNS switch are never assigned in the constructor; their
        /// constants match the int and bool defaults of 0 and false, so new instances still start
        /// with them.
        /// </summary>
        public const int WMI_Retry_Interval = 0;
        public const int WMI_Retries = 0;
        public const bool WMI_AutoCorrectRDNSInconsistency = false;

        /// <summary>
        /// The data-contract serializer does not run this constructor, so a deserialized instance
        /// gets only the values present in the data, and any missing member keeps its type default.
        /// </summary>
        public WmiGlobalSettings()
        {
            ConnectionRationMode = WmiConnectionRationMode.Undefined;
            UserImpersonationLevel = WMI_Default_ImpersonationLevel;
            KillProcessExcessiveError = WMI_Default_KillProcessExcessiveError;
            ExcessiveErrorThreshhold = WMI_Default_ExcessiveErrorThreshhold;
        }

        [DataMember]
        public ImpersonationLevel UserImpersonationLevel { get; set; }

        [DataMember]
        public int MaxRationedConnections { get; set; }

        [DataMember]
        public WmiConnectionRationMode ConnectionRationMode { get; set; }

        [DataMember]
        public bool KillProcessExcessiveError { get; set; }

        [DataMember]
        public int ExcessiveErrorThreshhold { get; set; }

        [DataMember]
        public int WmiRetries { get; set; }

        [DataMember]
        public int WmiRetryInterval { get; set; }

        [DataMember]
        public bool WmiAutoCorrectRDNSInconsistency { get; set; }


        public override string ToString()
        {
            var result = String.Format(
                @"UserImpersonationLevel:{0},MaxRationedConnections:{1},ConnectionRationMode:{2},KillProcessExcessiveError:{3},ExcessiveErrorThreshhold:{4},WmiRetries:{5},WmiRetryInterval:{6},WmiAutoCorrectRDNSInconsistency:{7}"
                , UserImpersonationLevel, MaxRationedConnections, ConnectionRationMode, KillProcessExcessiveError, ExcessiveErrorThreshhold, WmiRetries, WmiRetryInterval, WmiAutoCorrectRDNSInconsistency);
            return result;
        }
    }
}
