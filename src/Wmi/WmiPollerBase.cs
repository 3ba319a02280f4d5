/*
 * Base for WMI pollers: the public DoPoll validates and stores the global settings, node settings
 * and credentials, then times the subclass's own DoPoll(pollerSettings) inside a WMI duration
 * measure, with debug logging before and after. WMI exceptions are counted as errors and turned
 * into a failed result of the subclass's result type; any other exception propagates to the
 * caller. Globals, Settings and Credentials are instance state read by RunDoPoll, CreateWmiRequest
 * and the logging helpers, so those depend on SetPameters having run for the current poll.
 */
using System.Management;
using ValteMex.Logging;
using ValteMex.Net.WMI;
using ValteMex.Orion.Core.SharedCredentials.Credentials;

namespace ValteMex.Orion.Pollers.Framework.WMI
{
    public abstract class WmiPollerBase : PollerBase
    {
        private readonly PollerDescription descriptionInternal;

        protected abstract PollerResultBase DoPoll(PollerSettingsBase pollerSettings);

        public WmiPollerBase() : this(string.Empty, string.Empty)
        {
        }

        public WmiPollerBase(string pollerType, string resultType)
        {
            // ProgressType is left null.
            descriptionInternal = new PollerDescription { PollerType = pollerType, ResultType = resultType };
        }

        protected void SetPameters(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, ValteMex.Orion.Core.SharedCredentials.Credential credentials)
        {
            Globals = SettingsHelper.ValidateGlobalSettings<WmiGlobalSettings>(globalSettings);
            Settings = SettingsHelper.ValidateSettings<WmiSettings>(nodeSettings);
            Credentials = SettingsHelper.ValidateCredentials<UsernamePasswordCredential>(credentials);
        }

        public override PollerResultBase DoPoll(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, PollerSettingsBase pollerSettings, ValteMex.Orion.Core.SharedCredentials.Credential credentials)
        {
            // Validation runs outside the try, so a null or wrongly typed argument reaches the
            // caller as an exception instead of becoming a failed result.
            SetPameters(globalSettings, nodeSettings, credentials);
            try
            {
                using (var timeMeasure = PollerBasicPerfCounters.Instance.MeasureWmiPollerDuration())
                {
                    var result = RunDoPoll(pollerSettings);
                    // Stop's result goes to the RecordDuration hook, which is skipped when
                    // RunDoPoll throws.
                    RecordDuration(timeMeasure.Stop());

                    return result;
                }
            }
            catch (WmiHostNotRespondingException wmiNotRespERR)
            {
                PollerBasicPerfCounters.Instance.IncrementWmiPollerErrorCount();
                if (log.IsDebugEnabled)
                    log.DebugFormat("WMI Poller {0} on {1} failed: {2}", Description.PollerType, Settings.TargetIP, wmiNotRespERR.Message);
                return CreateFailedResult(wmiNotRespERR.ErrorNumber, wmiNotRespERR.Message);
            }
            catch (WmiExceptionBase wmiEx)
            {
                PollerBasicPerfCounters.Instance.IncrementWmiPollerErrorCount();
                if (log.IsErrorEnabled)
                    log.ErrorFormat("WMI Poller {0} on {1} failed: {2}", Description.PollerType, Settings.TargetIP, wmiEx.Message);
                return CreateFailedResult(wmiEx.ErrorNumber, wmiEx.Message);
            }
        }

        /// <summary>
        /// Builds the result through the subclass factory so a failure has the same concrete type
        /// as a successful poll, with Error set and Outcome Failed.
        /// </summary>
        protected PollerResultBase CreateFailedResult(uint errorNumber, string errorMessage)
        {
            var result = CreateResultInstance();

            result.Error = new ResultError(errorNumber, errorMessage);
            result.Outcome = ResultState.Failed;

            return result;
        }

        protected PollerResultBase RunDoPoll(PollerSettingsBase pollerSettings)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("Begin WmiPoll for Node:{0} Pollertype:{1}", Settings.TargetIP, descriptionInternal.PollerType);

            var result = DoPoll(pollerSettings);

            if (log.IsDebugEnabled)
                log.DebugFormat("End WmiPoll for Node:{0} Pollertype:{1} Result:{2}", Settings.TargetIP, descriptionInternal.PollerType, result != null ? result.ToString() : "No-Result");
            return result;
        }

        /// <summary>
        /// No-op hook; subclasses can override it to use the measured ticks.
        /// </summary>
        protected virtual void RecordDuration(long elapsedTicks)
        {
        }

        protected WmiRequest CreateWmiRequest(ObjectQuery query)
        {
            // A null query becomes an empty ObjectQuery before the request is built from the
            // stored settings and credentials.
            query = query ?? new ObjectQuery();
            return WmiHelper.CreateWmiRequest(query, Globals, Settings, Credentials);
        }

        public IWmiManager Manager
        {
            get { return WmiHelper.Manager; }
        }

        protected WmiGlobalSettings Globals { get; set; }
        protected WmiSettings Settings { get; set; }
        protected UsernamePasswordCredential Credentials { get; set; }
        public override PollerDescription Description { get { return descriptionInternal; } }

        protected void LogPoll()
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("DoPoll PollerType:{0} on IP:{1}", Description.PollerType, Settings.TargetIP);
        }

        protected void LogPoll(string oid)
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("DoPoll PollerType:{0} on IP:{1}, OID:{2}", Description.PollerType, Settings.TargetIP, oid);
        }
    }
}
