// Stand-in for the maker's ValteMex.Common.Diagnostics performance counters: in-memory counters instead of Windows performance counters.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;

namespace ValteMex.Common.Diagnostics
{
	public class PerformanceCounters
	{
		private readonly CounterCreationDataCollection counterData;
		private readonly Dictionary<string, long> values = new Dictionary<string, long>();

		public PerformanceCounters(string categoryName, CounterCreationDataCollection counterData, string instanceName)
		{
			this.counterData = counterData;
		}

		public bool Disabled { get; set; }

		/// <summary>
		/// Tells whether the counters of the named component are switched off by the appSetting
		/// "PerformanceCounters.{name}.Disabled".
		/// </summary>
		public static bool IsDisabled(string name, bool defaultValue)
		{
			bool disabled;
			return bool.TryParse(ConfigurationManager.AppSettings["PerformanceCounters." + name + ".Disabled"], out disabled) ? disabled : defaultValue;
		}

		/// <summary>
		/// Creates the counters. In-memory counters need no sampling, so the interval is not used.
		/// </summary>
		public void Initialize(TimeSpan sampleInterval)
		{
			lock (values)
			{
				foreach (CounterCreationData data in counterData)
					values[data.CounterName] = 0;
			}
		}

		public void Increment(string counterName)
		{
			IncrementBy(counterName, 1);
		}

		public void IncrementBy(string counterName, long value)
		{
			if (Disabled)
				return;

			lock (values)
			{
				values[counterName] = values[counterName] + value;
			}
		}

		public static AvgTimeMeasure CreateTimeMeasure(Action<long> reportElapsedTicks, bool disabled)
		{
			return new AvgTimeMeasure(reportElapsedTicks, disabled);
		}

		/// <summary>
		/// Measures the time from its creation; reports the elapsed ticks once, when stopped or disposed.
		/// </summary>
		public class AvgTimeMeasure : IDisposable
		{
			private readonly Action<long> report;
			private readonly Stopwatch stopwatch = Stopwatch.StartNew();
			private bool stopped;

			public AvgTimeMeasure(Action<long> report, bool disabled)
			{
				this.report = report;
				stopped = disabled;
			}

			public long Stop()
			{
				stopwatch.Stop();
				if (!stopped)
				{
					stopped = true;
					report(stopwatch.ElapsedTicks);
				}
				return stopwatch.ElapsedTicks;
			}

			public void Dispose()
			{
				Stop();
			}
		}
	}

	/// <summary>
	/// Counters shared by all processes of the product; in memory they are those of this process.
	/// </summary>
	public class PerformanceCountersMultiProcess : PerformanceCounters
	{
		public PerformanceCountersMultiProcess(string categoryName, CounterCreationDataCollection counterData)
			: base(categoryName, counterData, null)
		{
		}
	}
}
