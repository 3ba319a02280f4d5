using System;
using System.Net;

using ValteMex.Logging;
using ValteMex.Net.ICMP;

namespace ValteMex.Orion.Pollers.Framework.ICMP
{
    /// <summary>
    /// Basic implementation of a ICMP (Internet Control Message Protocol) based poller.
    /// </summary>
    /// <remarks>
    /// <b>ICMP Pollers</b> are pollers using ICMP protocol to poll targets.
    /// This includes supporting echo requests used for reachability testing and latency measurement.
    /// </remarks>
    public abstract class IcmpPollerBase : PollerBase
    {
        /// <summary>
        /// Settings are validated before the try, so a validation failure goes to the caller
        /// instead of becoming a Failed result. Any exception raised by the derived DoPoll becomes
        /// a Failed result and is counted as an ICMP poller error.
        /// </summary>
        public override PollerResultBase DoPoll(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, PollerSettingsBase pollerSettings, Core.SharedCredentials.Credential credentials)
        {
            this.Globals = SettingsHelper.ValidateGlobalSettings<IcmpGlobalSettings>(globalSettings);
            this.Settings = SettingsHelper.ValidateSettings<IcmpSettings>(nodeSettings);

            try
            {
                using (var duration = PollerBasicPerfCounters.Instance.MeasureIcmpPollerDuration())
                {
                    var pr = DoPoll(pollerSettings);
                    // Only a successful poll reaches RecordDuration, so failed polls add nothing
                    // to the custom measurements.
                    RecordDuration(duration.Stop());
                    return pr;
                }
            }
            catch (IcmpResponseException ex)
            {
				// ICMP response errors are expected poll outcomes, so they are logged only at
				// debug level and keep the exception's own error number.
				PollerBasicPerfCounters.Instance.IncrementIcmpPollerErrorCount();

                if (log.IsDebugEnabled)
                    log.DebugFormat("ICMP Poller {0} on {1} failed: {2}", Description.PollerType, Settings.TargetIP, ex.Message);

                var result = CreateResultInstance();
                result.Error = new ResultError(ex.ErrorNumber);
                result.Outcome = ResultState.Failed;
                return result;
            }
			catch (Exception ex)
			{
				// Unexpected exceptions are logged at error level and reported with the fixed
				// error number 1 plus the exception message.
				PollerBasicPerfCounters.Instance.IncrementIcmpPollerErrorCount();

				if (log.IsErrorEnabled)
					log.ErrorFormat("ICMP Poller {0} on {1} failed: {2}", Description.PollerType, Settings.TargetIP, ex.Message);

				var result = CreateResultInstance();
                result.Outcome = ResultState.Failed;
				result.Error = new ResultError(1, ex.Message);
				return result;
			}
		}

        // Abstract functions to be used and implemented in derived class
        protected abstract PollerResultBase DoPoll(PollerSettingsBase pollerSettings);

        /// <summary>
        /// Global ICMP access manager. Can be used for global ICMP operations.
        /// </summary>
        public IIcmpManager Manager => IcmpHelper.Manager;

        #region Properties Used By Inherited Methods Only
        /// <summary>
        /// Global settings for poller, which are the same for all pollers of the same instance.
        /// </summary>
        protected IcmpGlobalSettings Globals { get; set; }

        /// <summary>
        /// Settings for nodes given by poller. For each poller polling specified node, 
        /// settings are taken from this property
        /// </summary>
        protected IcmpSettings Settings { get; set; }
        #endregion

        protected void LogPoll()
        {
            if (log.IsDebugEnabled)
                log.DebugFormat("DoPoll PollerType:{0} on IP:{1}", Description.PollerType, Settings.TargetIP);
        }

        #region Wrapped IcmpHelper Calls
        /// <summary>
        /// Targets the node from the settings stored by the current DoPoll call, so it is only
        /// meaningful during a poll.
        /// </summary>
        public long Echo()
        {
            return IcmpHelper.Echo(this.Globals, this.Settings);
        }

        public long Echo(IPAddress targetIP)
        {
            return IcmpHelper.Echo(targetIP, this.Globals);
        }
        #endregion

        /// <summary>
        /// Hook for derived pollers. It receives the value returned by stopping the duration
        /// measure on a successful poll. The default does nothing.
        /// </summary>
        protected virtual void RecordDuration(long elapsedTicks)
        {
            // custom measurements
        }
    }
}
