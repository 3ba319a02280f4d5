// Stand-in for the maker's ValteMex.Net.ICMP library: echo requests sent with System.Net.NetworkInformation.Ping.
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace ValteMex.Net.ICMP
{
	/// <summary>
	/// Windows IP status codes; System.Net.NetworkInformation.IPStatus uses the same numbers.
	/// </summary>
	public enum Errors : uint
	{
		OK = 0,
		ERROR_CANCELLED = 1223,
		IP_BUF_TOO_SMALL = 11001,
		IP_DEST_NET_UNREACHABLE = 11002,
		IP_DEST_HOST_UNREACHABLE = 11003,
		IP_DEST_PROT_UNREACHABLE = 11004,
		IP_DEST_PORT_UNREACHABLE = 11005,
		IP_NO_RESOURCES = 11006,
		IP_BAD_OPTION = 11007,
		IP_HW_ERROR = 11008,
		IP_PACKET_TOO_BIG = 11009,
		IP_REQ_TIMED_OUT = 11010,
		IP_REQ_CANCELED = 11011,
		IP_BAD_ROUTE = 11012,
		IP_TTL_EXPIRED_TRANSIT = 11013,
		IP_TTL_EXPIRED_REASSEM = 11014,
		IP_PARAM_PROBLEM = 11015,
		IP_SOURCE_QUENCH = 11016,
		IP_OPTION_TOO_BIG = 11017,
		IP_BAD_DESTINATION = 11018,
		IP_GENERAL_FAILURE = 11050
	}

	public class EchoRequest
	{
		public byte[] Payload { get; set; }

		/// <summary>
		/// Timeout in milliseconds.
		/// </summary>
		public int Timeout { get; set; }

		public IPAddress SourceAddressV6 { get; set; }
	}

	public class EchoResponse
	{
		/// <summary>
		/// Round trip time in milliseconds.
		/// </summary>
		public long ResponseTime { get; set; }

		public Errors ErrorCodeEnum { get; set; }

		public uint ErrorCode
		{
			get { return (uint)ErrorCodeEnum; }
		}

		public string ErrorMessage { get; set; }
	}

	public class ICMP
	{
		public EchoResponse Echo(IPAddress address, EchoRequest request)
		{
			try
			{
				using (var ping = new Ping())
				{
					PingReply reply = ping.Send(address, request.Timeout, request.Payload);
					var error = reply.Status == IPStatus.Unknown ? Errors.IP_GENERAL_FAILURE : (Errors)reply.Status;
					return new EchoResponse { ResponseTime = reply.RoundtripTime, ErrorCodeEnum = error, ErrorMessage = reply.Status.ToString() };
				}
			}
			catch (Exception ex)
			{
				return new EchoResponse { ErrorCodeEnum = Errors.IP_GENERAL_FAILURE, ErrorMessage = ex.GetBaseException().Message };
			}
		}
	}
}
