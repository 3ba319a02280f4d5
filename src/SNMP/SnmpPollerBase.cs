/*
 * Abstract base for SNMP pollers. The public DoPoll validates global settings, node settings and
 * credentials, stores them in protected properties, and runs the derived DoPoll inside a duration
 * measurement. Any exception thrown there becomes a Failed result built by the derived
 * CreateResultInstance, and the error counter is incremented. The request helpers forward to
 * SnmpHelper together with the stored Globals, Settings and Credentials, so they only work after
 * DoPoll has set them. Debug logging of the poll target and text sanitizing (switched by a global
 * setting) use the same stored state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValteMex.Logging;
using ValteMex.Net.SNMP;
using ValteMex.Orion.Core.SharedCredentials;
using ValteMex.Orion.Core.SharedCredentials.Credentials;
using ValteMex.Orion.Common;
using ValteMex.Orion.Core.Common.Models;
using ValteMex.Orion.Core.Models.Credentials;

namespace ValteMex.Orion.Pollers.Framework.SNMP
{
    public abstract class SnmpPollerBase : PollerBase
    {
        #region Properties

        /// <summary>
        /// Gets default SNMP manager object
        /// </summary>
        /// <returns></returns>
        public ISnmpManager Manager
        {
            get { return SnmpHelper.Manager; }
        }

        /// <summary>
        /// Globals
        /// </summary>
        protected SnmpGlobalSettings Globals { get; set; }
        /// <summary>
        /// Settings
        /// </summary>
	    protected SnmpSettings Settings { get; set; }
        /// <summary>
        /// Credentials
        /// </summary>
        protected SnmpCredentials Credentials { get; set; }

        #endregion

        /// <summary>
        /// Validation runs before the try block, so an exception from SettingsHelper reaches the
        /// caller instead of becoming a Failed result. The validated values are kept on the
        /// instance and read by every helper below.
        /// </summary>
        public override PollerResultBase DoPoll(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, PollerSettingsBase pollerSettings, Credential credentials)
        {
            Globals = SettingsHelper.ValidateGlobalSettings<SnmpGlobalSettings>(globalSettings);
            Settings = SettingsHelper.ValidateSettings<SnmpSettings>(nodeSettings);
            Credentials = SettingsHelper.ValidateCredentials<SnmpCredentials>(credentials);

            try
            {
                // RecordDuration gets the measured ticks only when the derived poll returns
                // normally. On an exception the measurement is still disposed by the using block,
                // but no duration is recorded.
                using (var measure = PollerBasicPerfCounters.Instance.MeasureSnmpPollerDuration())
                {
                    var result = DoPoll(pollerSettings);
                    RecordDuration(measure.Stop());

                    return result;
                }
            }
            catch (SnmpResponseException ex)
            {
                // The device's error code and message are kept. For example, a response with a
                // NOSUCHOBJECT value reports 31002 through SnmpResponseException.
                PollerBasicPerfCounters.Instance.IncrementSnmpPollerErrorCount();

                var result = CreateResultInstance();
                result.Outcome = ResultState.Failed;
                result.Error = new ResultError(ex.ErrorNumber, ex.Message);
                return result;
            }
            catch (Exception ex)
            {
                // Any other exception is reported with error number 1 and its message, so the
                // caller always gets a result object rather than an exception.
                PollerBasicPerfCounters.Instance.IncrementSnmpPollerErrorCount();

                var result = CreateResultInstance();
                result.Outcome = ResultState.Failed;
                result.Error = new ResultError(1, ex.Message);
                return result;
            }
        }

        /// <summary>
        /// This runs after Globals, Settings and Credentials are stored. The base does not set
        /// Outcome on success, so the returned result must carry its own.
        /// </summary>
        protected abstract PollerResultBase DoPoll(PollerSettingsBase pollerSettings);

        /// <summary>
        /// Records the measured poll duration
        /// </summary>
        protected virtual void RecordDuration(long elapsedTicks)
        {
        }

        /// <summary>
        /// Reads Settings and Description, so it must be called during a poll, after the public
        /// DoPoll has stored settings.
        /// </summary>
        protected void LogPoll()
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("DoPoll PollerType:{0} on IP:{1}, Port:{2}, ProtocolVersion:{3}", Description.PollerType, Settings.TargetIP, Settings.AgentPort, Settings.ProtocolVersion);
        }
        
        protected void LogPoll(string oid)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("DoPoll PollerType:{0} on IP:{1}, Port:{2}, ProtocolVersion:{3}, OID:{4}", Description.PollerType, Settings.TargetIP, Settings.AgentPort, Settings.ProtocolVersion, oid);
        }

        /// <summary>
        /// Protects given text from VulnerabilityCheck
        /// </summary>
        public string SecureString(string text)
        {
            // When the global VulnerabilityCheckDisabled flag is set, the text is returned
            // unchanged; otherwise it goes through VulnerabilityHelper.GetSafeText. Globals must
            // already be set.
            return Globals.VulnerabilityCheckDisabled
                ? text
                : ValteMex.Orion.Core.Common.VulnerabilityHelper.GetSafeText(text);
        }


        #region SNMP request methods

        /// <summary>
        /// Creates SNMP request based on settings
        /// </summary>
        /// <returns></returns>
        public SNMPRequest CreateRequest()
        {
            // The request is built from the state stored by the last DoPoll call on this instance.
            return SnmpHelper.GetRequest(Globals, Settings, Credentials);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetOid"/>
        /// </summary>
        public COID GetOid(string oid)
        {
            return SnmpHelper.GetOid(oid, Globals, Settings, Credentials);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetResponseTime"/>
        /// </summary>
        public TimeSpan GetResponseTime(string oid, out COID coid)
        {
            // The out COID comes straight from SnmpHelper, alongside the measured response time.
            return SnmpHelper.GetResponseTime(oid, Globals, Settings, Credentials, out coid);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetOids"/>
        /// </summary>
        public List<COID> GetOids(List<string> oids)
        {
            // This wrapper and the ones below add nothing of their own. Each forwards its
            // arguments together with the stored Globals, Settings and Credentials.
            return SnmpHelper.GetOids(oids, Globals, Settings, Credentials);
        }
        
        /// <summary>
        /// <see cref="SnmpHelper.GetNextOids"/>
        /// </summary>
        public List<COID> GetNextOids(List<string> oids)
        {
            return SnmpHelper.GetNextOids(oids, Globals, Settings, Credentials);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetNextOid"/>
        /// </summary>
        public List<COID> GetNextOid(string oid)
        {
            return SnmpHelper.GetNextOid(oid, Globals, Settings, Credentials);
        }

        /// <summary>
        /// <see cref="SnmpHelper.TryGetOids"/>
        /// </summary>
        public List<COID> TryGetOids(List<string> oids)
        {
            return SnmpHelper.TryGetOids(oids, Globals, Settings, Credentials);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetSubTree"/>
        /// </summary>
        public List<COID> GetSubTree(string oid)
        {
            return SnmpHelper.GetSubTree(oid, Globals, Settings, Credentials);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetSubTree"/>
        /// </summary>
        public List<COID> GetSubTree(string oid, Func<COID, bool> stopFunc)
        {
            return SnmpHelper.GetSubTree(oid, Globals, Settings, Credentials, stopFunc);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetSubTreeGetNext"/>
        /// </summary>
        public List<COID> GetSubTreeGetNext(string oid)
        {
            return SnmpHelper.GetSubTreeGetNext(oid, Globals, Settings, Credentials);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetSubTreeGetNext"/>
        /// </summary>
        public List<COID> GetSubTreeGetNext(string oid, Func<COID, bool> stopFunc)
        {
            return SnmpHelper.GetSubTreeGetNext(oid, Globals, Settings, Credentials, stopFunc);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetSubTreeBulk"/>
        /// </summary>
        public List<COID> GetSubTreeBulk(string oid)
        {
            return SnmpHelper.GetSubTreeBulk(oid, Globals, Settings, Credentials);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetSubTreeBulk"/>
        /// </summary>
        public List<COID> GetSubTreeBulk(string oid, Func<COID, bool> stopFunc)
        {
            return SnmpHelper.GetSubTreeBulk(oid, Globals, Settings, Credentials, stopFunc);
        }

        /// <summary>
        /// <see cref="SnmpHelper.GetTable"/>
        /// </summary>
        public COID[][] GetTable(IEnumerable<string> columnOIDs)
        {
            return SnmpHelper.GetTable(columnOIDs, Globals, Settings, Credentials);
        }

        #endregion SNMP request methods
    }
}
