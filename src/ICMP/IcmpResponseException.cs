/*
 * An exception for a failed ICMP echo that keeps the numeric error code and exposes a formatted
 * text as its Message.
 */
using System;

namespace ValteMex.Orion.Pollers.Framework.ICMP
{
	public class IcmpResponseException : Exception
	{
		public IcmpResponseException(Net.ICMP.EchoResponse response)
		{
			if (response == null)
				throw new ArgumentNullException("response");

			SetValues(response.ErrorCode, response.ErrorMessage);
		}

		public IcmpResponseException(uint errorNumber, string message)
		{
			SetValues(errorNumber, message);
		}

		private void SetValues(uint errorNumber, string message)
		{
			ErrorNumber = errorNumber;
			// For example, errorNumber 5 and message "x" give "Error 5 - x". The override below
			// returns this text instead of the base exception message.
			MessageInternal = String.Format("Error {0} - {1}", errorNumber, message);
		}

		public uint ErrorNumber { get; set; }

		public string MessageInternal { get; set; }
		
		public override string Message
		{
			get
			{
				return MessageInternal;
			}
		}

    }
}
