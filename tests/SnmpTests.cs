/*
 * Runs a real snmpd as an xUnit collection fixture. SnmpAgent picks a free loopback UDP port,
 * starts the daemon and blocks until a query is answered. Through SnmpCollection, one agent serves
 * every class in the "SNMP" collection and is disposed after the last of them. SnmpPollerTests
 * receive that agent in their constructor and poll it through TestSnmpPoller, each handing in its
 * own query as a delegate. The expected strings come from the agent's configuration file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ValteMex.Net.SNMP;
using ValteMex.Orion.Core.Models.Credentials;
using ValteMex.Orion.Pollers.Framework.ICMP;
using ValteMex.Orion.Pollers.Framework.SNMP;
using Xunit;

namespace ValteMex.Orion.Pollers.Framework.Tests
{
	/// <summary>
	/// Debian's snmpd, started from tests/snmpd.conf on a free 127.0.0.1 port.
	/// </summary>
	public class SnmpAgent : IDisposable
	{
		/// <summary>
		/// Community credentials used by the agent tests, the readiness probe and SnmpHelperTests.
		/// </summary>
		public static readonly SnmpCredentialsV2 Public = new SnmpCredentialsV2 { Community = "public" };

		/// <summary>
		/// Each agent gets its own temp directory for its log and persistent files; Dispose deletes
		/// it.
		/// </summary>
		private readonly string directory = Path.Combine(Path.GetTempPath(), "snmpd-" + Guid.NewGuid().ToString("N"));
		private readonly Process process;

		public SnmpAgent()
		{
			Directory.CreateDirectory(directory);
			// Binding to port 0 lets the system pick a free port. The socket is closed again
			// before snmpd binds to that port.
			using (var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				Port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;

			// The configuration file is read from the test output directory.
			string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "snmpd.conf");
			// -f keeps snmpd in the foreground, so the process handle is the daemon that Kill
			// stops. -C skips the default configuration files so only the -c file applies. The log
			// and persistent state go into the temp directory, and the daemon listens only on
			// loopback at the chosen port.
			process = Process.Start(new ProcessStartInfo("/usr/sbin/snmpd",
				string.Format("-f -C -c \"{0}\" -Lf \"{1}/snmpd.log\" --persistentDir=\"{1}\" udp:127.0.0.1:{2}", config, directory, Port)) { UseShellExecute = false });

			// A short timeout with no retries makes each readiness probe fail fast while the
			// daemon is still starting.
			var globals = new SnmpGlobalSettings { RequestTimeout = 200, RequestRetries = 0 };
			// Failed probes sleep 100 ms while attempt is below 50. At attempt 50 the filter is
			// false and the exception escapes, failing the fixture. The worst case is 51 probes at
			// 200 ms plus 50 sleeps, about 15 seconds.
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					SnmpHelper.GetOid("1.3.6.1.2.1.1.5.0", globals, Settings(SNMPVersion.SNMP2c), Public);
					return;
				}
				catch (SnmpResponseException) when (attempt < 50)
				{
					Thread.Sleep(100);
				}
			}
		}

		public int Port { get; private set; }

		public SnmpSettings Settings(SNMPVersion version)
		{
			// Targets loopback at the agent's port; each test picks the protocol version.
			return new SnmpSettings { TargetIP = IPAddress.Loopback, AgentPort = Port, ProtocolVersion = version };
		}

		public TestResult Poll(SNMPVersion version, SnmpCredentials credentials, Func<TestSnmpPoller, IEnumerable<COID>> query, SnmpGlobalSettings globals = null)
		{
			// Each call takes a poller from the factory and sets its Query before DoPoll, so the
			// base class's poll runs that delegate.
			var poller = (TestSnmpPoller)PollerFactory.GetInstance().CreatePoller("N.Details.SNMP.Test");
			poller.Query = query;
			return (TestResult)poller.DoPoll(globals ?? new SnmpGlobalSettings(), Settings(version), null, credentials);
		}

		public void Dispose()
		{
			// Waiting for the exit releases the daemon's files before the directory is deleted.
			process.Kill();
			process.WaitForExit();
			Directory.Delete(directory, true);
		}
	}

	[CollectionDefinition("SNMP")]
	public class SnmpCollection : ICollectionFixture<SnmpAgent>
	{
	}

	[Collection("SNMP")]
	public class SnmpPollerTests
	{
		private const string SysName = "1.3.6.1.2.1.1.5.0";
		private const string SysLocation = "1.3.6.1.2.1.1.6.0";

		private readonly SnmpAgent agent;

		public SnmpPollerTests(SnmpAgent agent)
		{
			this.agent = agent;
		}

		[Fact]
		public void GetOidsReturnsTheAgentsValues()
		{
			var poller = (TestSnmpPoller)PollerFactory.GetInstance().CreatePoller("N.Details.SNMP.Test");
			TimeSpan responseTime = TimeSpan.Zero;
			// The closure writes responseTime from inside the poll, so the test can check it
			// afterwards.
			poller.Query = p =>
			{
				COID coid;
				responseTime = p.GetResponseTime(SysName, out coid);
				return p.GetOids(new List<string> { SysName, SysLocation });
			};

			var result = (TestResult)poller.DoPoll(new SnmpGlobalSettings(), agent.Settings(SNMPVersion.SNMP2c), null, SnmpAgent.Public);

			Assert.Equal(ResultState.Success, result.Outcome);
			Assert.Equal(new[] { "poller-test-agent", "poller-test-lab" }, result.Values);
			Assert.True(responseTime > TimeSpan.Zero);
			// RecordedTicks is set only by the RecordDuration override, so a positive value shows
			// that the base class timed the poll.
			Assert.True(poller.RecordedTicks > 0);
		}

		[Theory]
		[InlineData(SNMPVersion.SNMP1)]
		[InlineData(SNMPVersion.SNMP2c)]
		public void WalkReturnsTheSubtree(SNMPVersion version)
		{
			var oids = new List<COID>();
			// The lambda both stores the walk in oids and returns it as the poll's values.
			var result = agent.Poll(version, SnmpAgent.Public, p => oids = p.GetSubTree("1.3.6.1.2.1.1"));

			Assert.Equal(ResultState.Success, result.Outcome);
			Assert.All(oids, n => Assert.StartsWith("1.3.6.1.2.1.1.", n.OID));
			Assert.Equal("poller-test-lab", oids.Single(n => n.OID == SysLocation).Value);
			// The count of distinct OIDs equals the total, so the walk returned no OID twice.
			Assert.Equal(oids.Count, oids.Select(n => n.OID).Distinct().Count());
			Assert.Contains(oids, n => n.ValueType == SNMPValueType.SNMPTimeTicks && n.NumberValue > 0);
		}

		[Fact]
		public void GetTableJoinsColumnsByIndex()
		{
			COID[][] table = null;
			// GetTable returns one array more than the columns asked for. The lambda hands the
			// third array back as the poll's values.
			agent.Poll(SNMPVersion.SNMP2c, SnmpAgent.Public, p => (table = p.GetTable(new[] { "1.3.6.1.2.1.2.2.1.1", "1.3.6.1.2.1.2.2.1.2" }))[2]);

			Assert.Equal(3, table.Length);
			Assert.NotEmpty(table[0]);
			for (int row = 0; row < table[0].Length; row++)
				Assert.Equal(table[0][row].OID, table[1][row].Value);
			// The last array holds the second requested column, which includes the loopback
			// interface "lo".
			Assert.Contains(table[2], n => n.Value == "lo");
		}

		[Theory]
		[InlineData(SNMPVersion.SNMP1)]
		[InlineData(SNMPVersion.SNMP2c)]
		public void TryGetOidsLeavesOutAMissingOid(SNMPVersion version)
		{
			// The middle OID does not exist on the agent; under both versions it is left out and
			// the other two keep their order.
			var result = agent.Poll(version, SnmpAgent.Public, p => p.TryGetOids(new List<string> { SysName, "1.3.6.1.2.1.1.99.0", SysLocation }));

			Assert.Equal(new[] { "poller-test-agent", "poller-test-lab" }, result.Values);
		}

		[Fact]
		public void V3AuthPrivQueryReturnsTheAgentsValue()
		{
			// These credentials must match the v3 user in the agent's configuration, and both keys
			// are given as passwords.
			var credentials = new SnmpCredentialsV3
			{
				UserName = "pollerv3",
				AuthenticationType = SNMPv3AuthType.SHA1,
				AuthenticationPassword = "pollerauthpass",
				AuthenticationKeyIsPassword = true,
				PrivacyType = SNMPv3PrivacyType.AES128,
				PrivacyPassword = "pollerprivpass",
				PrivacyKeyIsPassword = true
			};

			var result = agent.Poll(SNMPVersion.SNMP3, credentials, p => new[] { p.GetOid(SysName) });

			Assert.Equal(new[] { "poller-test-agent" }, result.Values);
		}

		[Fact]
		public void AgentThatDoesNotAnswerGivesFailedResult()
		{
			// The agent does not answer this community, so the poll waits 300 ms once with no
			// retry and then fails.
			var result = agent.Poll(SNMPVersion.SNMP2c, new SnmpCredentialsV2 { Community = "ignored" }, p => new[] { p.GetOid(SysName) },
				new SnmpGlobalSettings { RequestTimeout = 300, RequestRetries = 0 });

			Assert.Equal(ResultState.Failed, result.Outcome);
			Assert.Equal(SNMPManager.ErrorNoResponse, result.Error.ErrorCode);
			Assert.Contains("Timeout", result.Error.ErrorMessage);
		}

		[Fact]
		public void WrongSettingsTypesAreRefused()
		{
			// Built directly rather than through the factory, since the poll never gets past the
			// type checks.
			var poller = new TestSnmpPoller();

			// Each call passes a wrong type in exactly one argument: the global settings, then the
			// poller settings, then the credentials. Each throws InvalidCastException.
			Assert.Throws<InvalidCastException>(() => poller.DoPoll(new IcmpGlobalSettings(), agent.Settings(SNMPVersion.SNMP2c), null, SnmpAgent.Public));
			Assert.Throws<InvalidCastException>(() => poller.DoPoll(new SnmpGlobalSettings(), new IcmpSettings(), null, SnmpAgent.Public));
			Assert.Throws<InvalidCastException>(() => poller.DoPoll(new SnmpGlobalSettings(), agent.Settings(SNMPVersion.SNMP2c), null,
				new Core.SharedCredentials.Credentials.UsernamePasswordCredential()));
		}

		[Fact]
		public void InventoryReturnsTheAgentsValues()
		{
			// The public DoInventory of the base class runs the override, which walks the system
			// subtree.
			var result = (TestInventoryResult)new TestSnmpInventory().DoInventory(new SnmpGlobalSettings(), agent.Settings(SNMPVersion.SNMP2c), null, SnmpAgent.Public);

			Assert.Equal(ResultState.Success, result.Outcome);
			Assert.Contains("poller-test-agent", result.Values);
		}
	}
}
