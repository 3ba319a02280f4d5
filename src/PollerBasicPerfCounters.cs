/*
 * Process-wide performance counters for basic pollers: poll counts, error counts and average poll
 * durations for WMI, SNMP and ICMP. Every value is written twice, once to an aggregate category
 * and once to a per-process instance named after the process id, and both sets take the same
 * disabled switch read at setup. Callers either call an Increment method directly or wrap a poll
 * in a Measure method, whose callback adds the elapsed time, bumps the average's base counter and
 * also counts the poll.
 */
using System;
using System.Diagnostics;
using ValteMex.Common.Diagnostics;
using ValteMex.Logging;

namespace ValteMex.Orion.Pollers.Framework
{
    public sealed class PollerBasicPerfCounters
    {
        #region Private fields
        /// <summary>
        /// Category holding one counter instance per process, named by the PID string built in
        /// SetupCounters.
        /// </summary>
        private const string PerfCounterCategoryPerInstance = "ValteMex: PollerBasic Benchmarks";
        private const string PerfCounterCategoryAggregate = "ValteMex: PollerBasic Benchmarks Aggregate";

        /// <summary>
        /// Each counter name is used both in the creation data and in every Increment call, so the
        /// two must stay identical.
        /// </summary>
        private const string CounterWmiPollerCount = "WmiPollerCount";
        private const string CounterSnmpPollerCount = "SnmpPollerCount";
        private const string CounterIcmpPollerCount = "IcmpPollerCount";

        private const string CounterWmiPollerErrorCount = "WmiPollerErrorCount";
        private const string CounterSnmpPollerErrorCount = "SnmpPollerErrorCount";
        private const string CounterIcmpPollerErrorCount = "IcmpPollerErrorCount";

        /// <summary>
        /// Each average timer has a matching base counter; the reported average is the ticks added
        /// to the timer divided by how many times the base was incremented.
        /// </summary>
        private const string CounterAvgSnmpPollerDuration = "AvgSnmpPollerDuration";
        private const string CounterAvgSnmpPollerDurationBase = "AvgSnmpPollerDurationBase";

        private const string CounterAvgWmiPollerDuration = "AvgWmiPollerDuration";
        private const string CounterAvgWmiPollerDurationBase = "AvgWmiPollerDurationBase";

        private const string CounterAvgIcmpPollerDuration = "AvgIcmpPollerDuration";
        private const string CounterAvgIcmpPollerDurationBase = "AvgIcmpPollerDurationBase";

        /// <summary>
        /// Created during type initialization; the constructor is public, so any extra instance
        /// sets up its own counter objects again.
        /// </summary>
        private static PollerBasicPerfCounters _instance =
                new PollerBasicPerfCounters();

        private readonly Log log = new Log();
        private PerformanceCountersMultiProcess aggregate;
        private PerformanceCounters counters;
        #endregion

        public static PollerBasicPerfCounters Instance
        {
            get { return _instance; }
        }

        public PollerBasicPerfCounters()
        {
            SetupCounters();
        }

        #region Counters setup

        /// <summary>
        /// Builds a new collection on each call so the aggregate and per-process objects never
        /// share one. Order matters: an AverageBase counter has to come directly after the
        /// AverageTimer32 counter it divides, as each pair below does.
        /// </summary>
        private CounterCreationDataCollection CreateCounterCollection()
        {
            return new CounterCreationDataCollection
                    {
                        new CounterCreationData(CounterWmiPollerCount, string.Empty, PerformanceCounterType.NumberOfItems64),
                        new CounterCreationData(CounterSnmpPollerCount, string.Empty, PerformanceCounterType.NumberOfItems64),
                        new CounterCreationData(CounterIcmpPollerCount, string.Empty, PerformanceCounterType.NumberOfItems64),
                        new CounterCreationData(CounterWmiPollerErrorCount, string.Empty, PerformanceCounterType.NumberOfItems32),
                        new CounterCreationData(CounterSnmpPollerErrorCount, string.Empty, PerformanceCounterType.NumberOfItems32),
                        new CounterCreationData(CounterIcmpPollerErrorCount, string.Empty, PerformanceCounterType.NumberOfItems32),
                        new CounterCreationData(CounterAvgSnmpPollerDuration, string.Empty, PerformanceCounterType.AverageTimer32),
                        new CounterCreationData(CounterAvgSnmpPollerDurationBase, string.Empty, PerformanceCounterType.AverageBase),
                        new CounterCreationData(CounterAvgWmiPollerDuration, string.Empty, PerformanceCounterType.AverageTimer32),
                        new CounterCreationData(CounterAvgWmiPollerDurationBase, string.Empty, PerformanceCounterType.AverageBase),
                        new CounterCreationData(CounterAvgIcmpPollerDuration, string.Empty, PerformanceCounterType.AverageTimer32),
                        new CounterCreationData(CounterAvgIcmpPollerDurationBase, string.Empty, PerformanceCounterType.AverageBase)
                    };
        }

        private void SetupCounters()
        {
            // Looked up once under "PollersBasic"; the same result is applied to both counter
            // sets.
            var disabled = PerformanceCounters.IsDisabled("PollersBasic", false);

            this.aggregate = new PerformanceCountersMultiProcess(PerfCounterCategoryAggregate, CreateCounterCollection())
                                                                {
                                                                    Disabled = disabled
                                                                };
            this.aggregate.Initialize(TimeSpan.FromSeconds(1));

            // The instance name, e.g. "PID:4120" for process 4120, keeps each process's numbers
            // apart in the per-instance category.
            this.counters = new PerformanceCounters(PerfCounterCategoryPerInstance, CreateCounterCollection(),
                                                    string.Format("PID:{0}", Process.GetCurrentProcess().Id))
                                                    {
                                                        Disabled = disabled
                                                    };
            this.counters.Initialize(TimeSpan.FromSeconds(1));
        }
        #endregion

        #region Incrementors

        /// <summary>
        /// Each Increment method adds one to the same-named counter in both sets.
        /// </summary>
        public void IncrementWmiPollerCount()
        {
            this.aggregate.Increment(CounterWmiPollerCount);
            this.counters.Increment(CounterWmiPollerCount);
        }

        public void IncrementSnmpPollerCount()
        {
            this.aggregate.Increment(CounterSnmpPollerCount);
            this.counters.Increment(CounterSnmpPollerCount);
        }

        public void IncrementIcmpPollerCount()
        {
            this.aggregate.Increment(CounterIcmpPollerCount);
            this.counters.Increment(CounterIcmpPollerCount);
        }

        /// <summary>
        /// Error counters are 32-bit, while the poll counts above are 64-bit.
        /// </summary>
        public void IncrementWmiPollerErrorCount()
        {
            this.aggregate.Increment(CounterWmiPollerErrorCount);
            this.counters.Increment(CounterWmiPollerErrorCount);
        }

        public void IncrementSnmpPollerErrorCount()
        {
            this.aggregate.Increment(CounterSnmpPollerErrorCount);
            this.counters.Increment(CounterSnmpPollerErrorCount);
        }

        public void IncrementIcmpPollerErrorCount()
        {
            this.aggregate.Increment(CounterIcmpPollerErrorCount);
            this.counters.Increment(CounterIcmpPollerErrorCount);
        }

        /// <summary>
        /// Returns a measure whose callback receives the elapsed ticks n: n goes onto the SNMP
        /// timer and the base goes up by one in both sets, so two polls of 30 and 50 ticks average
        /// 40 ticks. The callback also adds one to the SNMP poll count, so a measured poll is
        /// already counted. The last argument is true only when both sets are disabled.
        /// </summary>
        public PerformanceCounters.AvgTimeMeasure MeasureSnmpPollerDuration()
        {
            return PerformanceCounters.CreateTimeMeasure((long n) =>
            {
                this.aggregate.IncrementBy(CounterAvgSnmpPollerDuration, n);
                this.aggregate.Increment(CounterAvgSnmpPollerDurationBase);
                this.counters.IncrementBy(CounterAvgSnmpPollerDuration, n);
                this.counters.Increment(CounterAvgSnmpPollerDurationBase);
                IncrementSnmpPollerCount();
            }, this.aggregate.Disabled && this.counters.Disabled);
        }

        /// <summary>
        /// Same pattern as the SNMP measure, writing the WMI timer, its base and the WMI poll
        /// count.
        /// </summary>
        public PerformanceCounters.AvgTimeMeasure MeasureWmiPollerDuration()
        {
            return PerformanceCounters.CreateTimeMeasure((long n) =>
            {
                this.aggregate.IncrementBy(CounterAvgWmiPollerDuration, n);
                this.aggregate.Increment(CounterAvgWmiPollerDurationBase);
                this.counters.IncrementBy(CounterAvgWmiPollerDuration, n);
                this.counters.Increment(CounterAvgWmiPollerDurationBase);
                IncrementWmiPollerCount();
            }, this.aggregate.Disabled && this.counters.Disabled);
        }


        /// <summary>
        /// Same pattern again for ICMP.
        /// </summary>
        public PerformanceCounters.AvgTimeMeasure MeasureIcmpPollerDuration()
        {
            return PerformanceCounters.CreateTimeMeasure((long n) =>
            {
                this.aggregate.IncrementBy(CounterAvgIcmpPollerDuration, n);
                this.aggregate.Increment(CounterAvgIcmpPollerDurationBase);
                this.counters.IncrementBy(CounterAvgIcmpPollerDuration, n);
                this.counters.Increment(CounterAvgIcmpPollerDurationBase);
                IncrementIcmpPollerCount();
            }, this.aggregate.Disabled && this.counters.Disabled);
        }
        #endregion

    }
}
