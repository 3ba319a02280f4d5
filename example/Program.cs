/*
 * Defines two pollers, one that times an ICMP echo and one that reads three SNMP values into a
 * name-keyed dictionary, plus a console entry point that runs them. Main takes a poller-type
 * pattern, a target IP, an SNMP community and an SNMP agent port, and asks PollerFactory for the
 * matching pollers. For each one it picks settings by the polling technology parsed from the
 * poller's type string, and skips any type other than ICMP or SNMP. It then polls and prints the
 * outcome, followed by the error if one is set, otherwise the result's own text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ValteMex.Net.SNMP;
using ValteMex.Orion.Core.Models.Credentials;
using ValteMex.Orion.Core.SharedCredentials;
using ValteMex.Orion.Pollers.Framework;
using ValteMex.Orion.Pollers.Framework.ICMP;
using ValteMex.Orion.Pollers.Framework.SNMP;

namespace ValteMex.Orion.Pollers.Example
{
	// The pollers a plug-in defines.

	public class ResponseTimeResult : PollerResultBase
	{
		public long ResponseTime { get; set; }

		public override string ToString()
		{
			return string.Format("ResponseTime={0} ms", ResponseTime);
		}
	}

	public class DetailsResult : PollerResultBase
	{
		/// <summary>
		/// Keys come from the SNMP poller's names array, and ToString joins the entries as
		/// comma-separated "key=value" pairs.
		/// </summary>
		public Dictionary<string, string> Values = new Dictionary<string, string>();

		public override string ToString()
		{
			return string.Join(", ", Values.Select(n => n.Key + "=" + n.Value));
		}
	}

	public class IcmpResponseTimePoller : IcmpPollerBase
	{
		public override PollerDescription Description
		{
			// Main parses this PollerType string to choose which settings and credentials this
			// poller receives.
			get { return new PollerDescription { PollerType = "N.ResponseTime.ICMP.Native", ResultType = typeof(ResponseTimeResult).Name }; }
		}

		protected override PollerResultBase CreateResultInstance()
		{
			return new ResponseTimeResult();
		}

		protected override PollerResultBase DoPoll(PollerSettingsBase pollerSettings)
		{
			// Outcome is set to Success directly, and the value Echo returns is stored as
			// ResponseTime.
			return new ResponseTimeResult { Outcome = ResultState.Success, ResponseTime = Echo() };
		}
	}

	public class SnmpDetailsPoller : SnmpPollerBase
	{
		/// <summary>
		/// Paired with oids by index, so names[i] labels the value read for oids[i] and both arrays
		/// must keep the same length and order.
		/// </summary>
		private static readonly string[] names = { "sysName", "sysDescr", "sysUpTime" };
		private static readonly List<string> oids = new List<string> { "1.3.6.1.2.1.1.5.0", "1.3.6.1.2.1.1.1.0", "1.3.6.1.2.1.1.3.0" };

		public override PollerDescription Description
		{
			get { return new PollerDescription { PollerType = "N.Details.SNMP.Generic", ResultType = typeof(DetailsResult).Name }; }
		}

		protected override PollerResultBase CreateResultInstance()
		{
			return new DetailsResult();
		}

		protected override PollerResultBase DoPoll(PollerSettingsBase pollerSettings)
		{
			LogPoll();
			var result = new DetailsResult { Outcome = ResultState.Success };
			List<COID> values = GetOids(oids);
			// The loop needs values to line up with oids by position and hold at least
			// names.Length entries.
			for (int i = 0; i < names.Length; i++)
				result.Values[names[i]] = SecureString(values[i].Value);
			return result;
		}
	}

	// What the polling engine does: find the pollers, build their settings, poll.
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.Error.WriteLine("usage: ValteMex.Orion.Pollers.Example <poller type regex> <target IP> <SNMP community> <SNMP agent port>");
				// Exit code 2 means the argument count was wrong, and nothing is polled.
				return 2;
			}

			// IPAddress.Parse throws on a malformed address, which ends the program before any
			// poll.
			IPAddress target = IPAddress.Parse(args[1]);
			foreach (IPoller poller in PollerFactory.GetInstance().CreatePollers(args[0]))
			{
				GlobalSettingsBase globals;
				SettingsBase settings;
				Credential credentials = null;
				switch (PollerInfo.Parse(poller.Description.PollerType).PollingTechnology)
				{
					case "ICMP":
						globals = new IcmpGlobalSettings();
						settings = new IcmpSettings { TargetIP = target };
						break;
					case "SNMP":
						globals = new SnmpGlobalSettings();
						// The port is parsed only when an SNMP poller matches, so a bad port fails
						// only then.
						settings = new SnmpSettings { TargetIP = target, AgentPort = int.Parse(args[3]) };
						credentials = new SnmpCredentialsV2 { Community = args[2] };
						break;
					default:
						continue;
				}

				// Credentials stay null for ICMP pollers.
				PollerResultBase result = poller.DoPoll(globals, settings, null, credentials);
				Console.WriteLine("{0}: {1}", poller.Description.PollerType, result.Outcome);
				// The cast to object gives both branches one type, so the error prints if set and
				// the result's ToString otherwise.
				Console.WriteLine("  {0}", result.Error != null ? (object)result.Error : result);
			}
			// Returns 0 even when individual polls report errors.
			return 0;
		}
	}
}
