/*
 * Defines the description record and the abstract base that pollers derive from. A caller runs
 * DoPoll with the global, node and poller settings plus credentials and gets back a
 * PollerResultBase. Subclasses supply the result factory and the description, and Cancel only
 * raises a flag that polling code can read through CancelPending.
 */
using ValteMex.Logging;
using ValteMex.Orion.Core.SharedCredentials;

namespace ValteMex.Orion.Pollers.Framework
{
    public class PollerDescription
    {
        public string PollerType { get; set; }
        public string ResultType { get; set; }
        public string ProgressType { get; set; }
    }

    public abstract class PollerBase : IPoller
    {
        /// <summary>
        /// Static, so one logger is shared by every poller subclass.
        /// </summary>
        protected static readonly Log log = new Log();

        /// <summary>
        /// Volatile so a Cancel made on another thread is seen by a thread reading CancelPending;
        /// nothing here ever clears the flag.
        /// </summary>
        private volatile bool cancelPending;

        public bool CancelPending
        {
            get
            {
                return cancelPending;
            }
            private set
            {
                cancelPending = value;
            }
        }

        public virtual void Cancel()
        {
            CancelPending = true;
        }

        public abstract PollerDescription Description { get; }

        /// <summary>
        /// Public wrapper over the protected factory, so outside code can get an empty result of
        /// the poller's own concrete type.
        /// </summary>
        public PollerResultBase CreateDefaultResultInstance()
        {
            return CreateResultInstance();
        }

        protected abstract PollerResultBase CreateResultInstance();

        public abstract PollerResultBase DoPoll(GlobalSettingsBase globalSettings, SettingsBase nodeSettings, PollerSettingsBase pollerSettings, Credential credentials);
    }
}
