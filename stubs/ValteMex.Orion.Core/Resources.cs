// Stand-in for the maker's ValteMex.Orion.Core.Strings resources: the ICMP status messages that IcmpHelper names.
namespace ValteMex.Orion.Core.Strings
{
	public static class Resources
	{
		public const string CollectorLIBCODE_MZ0_1 = "The reply buffer was too small.";
		public const string CollectorLIBCODE_MZ0_2 = "The destination network was unreachable.";
		public const string CollectorLIBCODE_MZ0_3 = "The destination host was unreachable.";
		public const string CollectorLIBCODE_MZ0_4 = "The destination protocol was unreachable.";
		public const string CollectorLIBCODE_MZ0_5 = "The destination port was unreachable.";
		public const string CollectorLIBCODE_MZ0_6 = "Insufficient IP resources were available.";
		public const string CollectorLIBCODE_MZ0_7 = "A bad IP option was specified.";
		public const string CollectorLIBCODE_MZ0_8 = "A hardware error occurred.";
		public const string CollectorLIBCODE_MZ0_9 = "The packet was too big.";
		public const string CollectorLIBCODE_MZ0_10 = "The request timed out.";
		public const string CollectorLIBCODE_MZ0_11 = "The request was canceled.";
		public const string CollectorLIBCODE_MZ0_12 = "A bad route was specified.";
		public const string CollectorLIBCODE_MZ0_13 = "The time to live expired in transit.";
		public const string CollectorLIBCODE_MZ0_14 = "The time to live expired during fragment reassembly.";
		public const string CollectorLIBCODE_MZ0_15 = "A parameter problem occurred.";
		public const string CollectorLIBCODE_MZ0_16 = "Datagrams are arriving too fast to be processed (source quench).";
		public const string CollectorLIBCODE_MZ0_17 = "An IP option was too big.";
		public const string CollectorLIBCODE_MZ0_18 = "A bad destination was specified.";
		public const string CollectorLIBCODE_MZ0_19 = "A general failure occurred.";
		public const string CollectorLIBCODE_MZ0_20 = "The operation was cancelled.";
		public const string CollectorLIBCODE_MZ0_21 = "The ICMP request failed.";
	}
}
