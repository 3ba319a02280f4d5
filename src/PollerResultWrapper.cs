/*
 * Carries one poller result along with its assignment, a result type name and an outcome, as a
 * data contract that serializes those four properties, and turns it into text for logs. ToString
 * gives a fixed summary of poller type, net object and error. The IFormattable overload first
 * hands off to any custom formatter the provider supplies. Otherwise it reads each character of
 * the format string as a field selector and joins the chosen fields with commas.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

using ValteMex.Orion.Core.Common.Models;

namespace ValteMex.Orion.Pollers.Framework
{
	[Serializable]
	[DataContract(Namespace = "http://schemas.example/2008/Orion", Name = "PurePollerResultBase")]
	public class PollerResultWrapper : IFormattable
	{
		[DataMember]
		public PollerAssignment PollerAssignment { get; set; }

		[DataMember]
		public PollerResultBase PollerResult { get; set; }

		[DataMember]
		public string ResultType { get; set; }

		[DataMember]
		public ResultState Outcome { get; set; }

		// ctors
		public PollerResultWrapper()
		{
			// Starts with no assignment or result, an Unknown outcome and an empty type name, so
			// ToString prints only its prefix until the properties are set.
			this.PollerAssignment = null;
			this.PollerResult = null;
			this.Outcome = ResultState.Unknown;
			this.ResultType = string.Empty;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("PollerResultWrapper: ");
			if (this.PollerAssignment != null)
			{
				sb.AppendFormat("PollerType={0}", this.PollerAssignment.PollerType);
				sb.AppendFormat(", NetObject={0}:{1}", this.PollerAssignment.NetObjectType, this.PollerAssignment.NetObjectID);
			}
			// Error details appear only when both the result and its error exist; the code uses
			// the X specifier, so an integer error code of 255 prints as FF.
			if (this.PollerResult != null && this.PollerResult.Error != null)
			{
				sb.AppendFormat(" ErrorCode={0:X}", this.PollerResult.Error.ErrorCode);
				if (this.PollerResult.Error.ErrorMessage != null)
					sb.AppendFormat(", ErrorMessage={0}", this.PollerResult.Error.ErrorMessage);
			}
			return sb.ToString();
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (formatProvider != null)
			{
				ICustomFormatter formatter = formatProvider.GetFormat(this.GetType()) as ICustomFormatter;
				if (formatter != null)
					return formatter.Format(format, this, formatProvider);
			}

			// A null or "G" format gives the same text as ToString(); an empty string passes this
			// test and, with no specifiers to loop over, returns an empty string.
			if (format == null || format.Equals("G"))
				return this.ToString();

			StringBuilder sb = new StringBuilder();

			foreach (char specifier in format)
			{
				switch (specifier)
				{
					// assignment based
					case 'p':
						if (this.PollerAssignment != null)
						{
							// The separator goes in only after earlier output, so "pe" gives
							// "PollerType=..., ErrorCode=..." while "e" alone starts with
							// ErrorCode.
							if (sb.Length > 0)
								sb.Append(", ");
							sb.AppendFormat("PollerType={0}", this.PollerAssignment.PollerType);
						}
						break;

					case 'n':
						if (this.PollerAssignment != null)
						{
							if (sb.Length > 0)
								sb.Append(", ");
							sb.AppendFormat("NetObject={0}:{1}", this.PollerAssignment.NetObjectType, this.PollerAssignment.NetObjectID);
						}
						break;

					// result based
					case 'o':
						// Reads Outcome from the wrapped result, not this wrapper's own Outcome
						// property, and prints nothing when PollerResult is null.
						if (this.PollerResult != null)
						{
							if (sb.Length > 0)
								sb.Append(", ");
							sb.AppendFormat("Outcome={0}", this.PollerResult.Outcome);
						}
						break;

					// error outcome based
					case 'e':
						if (this.PollerResult != null && this.PollerResult.Error != null)
						{
							if (sb.Length > 0)
								sb.Append(", ");
							sb.AppendFormat("ErrorCode={0:X}", this.PollerResult.Error.ErrorCode);
							if (this.PollerResult.Error.ErrorMessage != null)
								sb.AppendFormat(", ErrorMessage={0}", this.PollerResult.Error.ErrorMessage);
						}
						break;

					// Any unknown character throws away what was built so far and returns the full
					// ToString text, so "px" gives the summary rather than just the poller type.
					default:
						return this.ToString();
				}
			}
			return sb.ToString();
		}
	}	// public class PollerResultWrapper
}	// namespace ValteMex.Orion.Pollers.Framework
