/*
 * Sends ICMP echo requests through a replaceable manager and turns error codes into readable
 * messages. The Echo overloads that take settings all end in the global-settings overload. It
 * builds one request from the payload and timeout and repeats it until a reply succeeds or the
 * retry count runs out. The overload that takes a ready request sends it once. Every Echo returns
 * the response time on success and throws IcmpResponseException carrying the failed response
 * otherwise.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ValteMex.Net.ICMP;

namespace ValteMex.Orion.Pollers.Framework.ICMP
{
	public class IcmpHelper
	{
		public const int STAT_NORESPONSE = -1;
		public const int STAT_UNKNOWN = -2;

		private static IIcmpManager icmpmanager;

		/// <summary>
		/// The backing field is static, so a manager assigned here replaces the shared adapter for
		/// every caller in the process until it is set back to null.
		/// </summary>
		public static IIcmpManager Manager
		{
			get
			{
				return icmpmanager == null ? IcmpManagerAdapter.Instance : icmpmanager;
			}
			set
			{
				icmpmanager = value;
			}
		}

		public static long Echo(IPAddress targetIP, IcmpGlobalSettings globalSettings)
		{
			return Echo(globalSettings, targetIP);
		}

		/// <summary>
		/// Sends the caller's request exactly once, with no retries and no changes to the request.
		/// </summary>
		public static long Echo(IPAddress targetIP, EchoRequest request)
		{
			if (targetIP == null)
				throw new ArgumentNullException("targetIP");

			if (request == null)
				throw new ArgumentNullException("request");

			var response = Manager.Echo(targetIP, request);
			if (response.ErrorCodeEnum == Errors.OK)
				return response.ResponseTime;
			
			throw new IcmpResponseException(response);
		}

		public static long Echo(IcmpGlobalSettings globalSettings, IcmpSettings settings)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");
			return Echo(globalSettings, settings.TargetIP);
		}

		/// <summary>
		/// Every attempt reuses the same request object, so the payload and timeout stay identical
		/// across retries.
		/// </summary>
		public static long Echo(IcmpGlobalSettings globalSettings, IPAddress targetIP)
		{
			if (globalSettings == null)
				throw new ArgumentNullException("globalSettings");

			if (targetIP == null)
				throw new ArgumentNullException("targetIP");
			
			var request = new EchoRequest();
			request.Payload = globalSettings.IcmpPayload;
			request.Timeout = globalSettings.Timeout;
			// Only IPv6 targets get an explicit source address, the IPv6 any-address; IPv4
			// requests leave it unset.
			if (targetIP.AddressFamily == AddressFamily.InterNetworkV6)
			{
				request.SourceAddressV6 = IPAddress.IPv6Any;
			}

			// Example with ResponseTimeRetryCount 1: the first failure sees 0 < 1 and tries again,
			// and the second failure sees 1 >= 1 and throws. A count of 0 or less allows one
			// attempt only.
			int retryCount = 0;
			while (true)
			{
				var response = Manager.Echo(targetIP, request);
				if (response.ErrorCodeEnum == Errors.OK)
					return response.ResponseTime;

				if (retryCount >= globalSettings.ResponseTimeRetryCount)
					throw new IcmpResponseException(response);

				retryCount++;
			}

		}

		/// <summary>
		/// Known codes get their resource message. Unknown codes, or any exception during the
		/// lookup, fall back to the generic message, so this method never returns null.
		/// </summary>
		public static string TranslateResponseErrorCode(UInt32 errorCode)
		{
			try
			{
				var error = TranslateWellKnowErrorCode(errorCode);
				return error ?? Core.Strings.Resources.CollectorLIBCODE_MZ0_21; //generic message
			}
			catch (Exception)
			{
				return Core.Strings.Resources.CollectorLIBCODE_MZ0_21; //generic message
			}
		}

		/// <summary>
		/// Returns false only for codes outside the switch. OK yields an empty, non-null message,
		/// so it counts as translated.
		/// </summary>
		public static bool TryTranslateResponseErrorCode(UInt32 errorCode, out string errorMessage)
		{
			errorMessage = TranslateWellKnowErrorCode(errorCode);
			return (errorMessage != null);
		}

		private static string TranslateWellKnowErrorCode(uint errorCode)
		{
			var eErrorCode = (Errors) errorCode;
			switch (eErrorCode)
			{
				case Errors.OK:
					return "";
				//IP Status Codes - http://msdn.microsoft.com/en-us/library/aa925915(v=MSDN.10).aspx
				case Errors.IP_BUF_TOO_SMALL:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_1;
				case Errors.IP_DEST_NET_UNREACHABLE:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_2;
				case Errors.IP_DEST_HOST_UNREACHABLE:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_3;
				case Errors.IP_DEST_PROT_UNREACHABLE:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_4;
				case Errors.IP_DEST_PORT_UNREACHABLE:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_5;
				case Errors.IP_NO_RESOURCES:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_6;
				case Errors.IP_BAD_OPTION:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_7;
				case Errors.IP_HW_ERROR:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_8;
				case Errors.IP_PACKET_TOO_BIG:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_9;
				case Errors.IP_REQ_TIMED_OUT:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_10;
                case Errors.IP_REQ_CANCELED:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_11;
				case Errors.IP_BAD_ROUTE:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_12;
				case Errors.IP_TTL_EXPIRED_TRANSIT:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_13;
				case Errors.IP_TTL_EXPIRED_REASSEM:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_14;
				case Errors.IP_PARAM_PROBLEM:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_15;
				case Errors.IP_SOURCE_QUENCH:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_16;
				case Errors.IP_OPTION_TOO_BIG:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_17;
				case Errors.IP_BAD_DESTINATION:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_18;
				case Errors.IP_GENERAL_FAILURE:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_19;
				case Errors.ERROR_CANCELLED:
					return Core.Strings.Resources.CollectorLIBCODE_MZ0_20;
				// Null here is the signal that both public methods use to tell unknown codes
				// apart.
				default:
					return null;
			}
		}
	}
}
