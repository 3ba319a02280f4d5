// Stand-in for the maker's ValteMex.Logging library: the Log calls the framework makes, written through System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace ValteMex.Logging
{
	public class Log
	{
		private static readonly TraceSwitch level = new TraceSwitch("ValteMex.Logging", "Log level of the pollers framework", "Warning");

		public bool IsDebugEnabled
		{
			get { return level.TraceVerbose; }
		}

		public bool IsErrorEnabled
		{
			get { return level.TraceError; }
		}

		public void Verbose(string message)
		{
			Write(level.TraceVerbose, "VERBOSE", message, null);
		}

		public void Verbose(string message, Exception ex)
		{
			Write(level.TraceVerbose, "VERBOSE", message, ex);
		}

		public void VerboseFormat(string format, params object[] args)
		{
			Write(level.TraceVerbose, "VERBOSE", string.Format(format, args), null);
		}

		public void Debug(string message)
		{
			Write(level.TraceVerbose, "DEBUG", message, null);
		}

		public void Debug(string message, Exception ex)
		{
			Write(level.TraceVerbose, "DEBUG", message, ex);
		}

		public void DebugFormat(string format, params object[] args)
		{
			Write(level.TraceVerbose, "DEBUG", string.Format(format, args), null);
		}

		public void Warn(string message)
		{
			Write(level.TraceWarning, "WARN", message, null);
		}

		public void WarnFormat(string format, params object[] args)
		{
			Write(level.TraceWarning, "WARN", string.Format(format, args), null);
		}

		public void Error(string message, Exception ex)
		{
			Write(level.TraceError, "ERROR", message, ex);
		}

		public void ErrorFormat(string format, params object[] args)
		{
			Write(level.TraceError, "ERROR", string.Format(format, args), null);
		}

		private static void Write(bool enabled, string category, string message, Exception ex)
		{
			if (!enabled)
				return;

			Trace.WriteLine(ex == null ? message : message + Environment.NewLine + ex, category);
		}
	}
}
