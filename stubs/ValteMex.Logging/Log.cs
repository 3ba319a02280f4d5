// Stand-in for the maker's ValteMex.Logging library: the Log calls the framework makes, written through System.Diagnostics.Trace.
using System;
using System.Configuration;
using System.Diagnostics;

namespace ValteMex.Logging
{
	public class Log
	{
		private static readonly TraceLevel level = ReadLevel();

		/// <summary>
		/// The level is the appSetting "ValteMex.Logging.Level" (Off, Error, Warning, Info or Verbose), Warning by default.
		/// </summary>
		private static TraceLevel ReadLevel()
		{
			TraceLevel configured;
			return Enum.TryParse(ConfigurationManager.AppSettings["ValteMex.Logging.Level"], out configured) ? configured : TraceLevel.Warning;
		}

		public bool IsDebugEnabled
		{
			get { return level >= TraceLevel.Verbose; }
		}

		public bool IsErrorEnabled
		{
			get { return level >= TraceLevel.Error; }
		}

		public void Verbose(string message)
		{
			Write(level >= TraceLevel.Verbose, "VERBOSE", message, null);
		}

		public void Verbose(string message, Exception ex)
		{
			Write(level >= TraceLevel.Verbose, "VERBOSE", message, ex);
		}

		public void VerboseFormat(string format, params object[] args)
		{
			Write(level >= TraceLevel.Verbose, "VERBOSE", string.Format(format, args), null);
		}

		public void Debug(string message)
		{
			Write(level >= TraceLevel.Verbose, "DEBUG", message, null);
		}

		public void Debug(string message, Exception ex)
		{
			Write(level >= TraceLevel.Verbose, "DEBUG", message, ex);
		}

		public void DebugFormat(string format, params object[] args)
		{
			Write(level >= TraceLevel.Verbose, "DEBUG", string.Format(format, args), null);
		}

		public void Warn(string message)
		{
			Write(level >= TraceLevel.Warning, "WARN", message, null);
		}

		public void WarnFormat(string format, params object[] args)
		{
			Write(level >= TraceLevel.Warning, "WARN", string.Format(format, args), null);
		}

		public void Error(string message, Exception ex)
		{
			Write(level >= TraceLevel.Error, "ERROR", message, ex);
		}

		public void ErrorFormat(string format, params object[] args)
		{
			Write(level >= TraceLevel.Error, "ERROR", string.Format(format, args), null);
		}

		private static void Write(bool enabled, string category, string message, Exception ex)
		{
			if (!enabled)
				return;

			Trace.WriteLine(ex == null ? message : message + Environment.NewLine + ex, category);
		}
	}
}
