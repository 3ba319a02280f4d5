/*
 * Tests WMI pollers, inventory and WmiHelper against in-memory hosts. The constructor puts a
 * DataSet for each address into the static WmiManager.Hosts, with one table per WMI class, and an
 * address with no entry acts as a host that does not answer. RedirectingManager, installed in
 * WmiHelper.Manager by one test, shows that the helper's node checks query through that manager.
 */
using System.Collections.Generic;
using System.Data;
using System.Net;
using ValteMex.Net.WMI;
using ValteMex.Orion.Core.SharedCredentials.Credentials;
using ValteMex.Orion.Pollers.Framework.WMI;
using Xunit;

namespace ValteMex.Orion.Pollers.Framework.Tests
{
	public class WmiTests
	{
		private static readonly UsernamePasswordCredential credential = new UsernamePasswordCredential { Username = @"LAB\poller", Password = "secret" };

		public WmiTests()
		{
			// xUnit creates a new instance per test, so the hosts are written again before every
			// test; overwriting the same keys keeps repeated runs consistent.
			WmiManager.Hosts["127.0.0.11"] = Host("Microsoft Corporation", "WINHOST", "winhost.lab");
			// The second host differs in manufacturer and has no DNS host name, which the
			// validation and sys-name tests depend on.
			WmiManager.Hosts["127.0.0.12"] = Host("Other Vendor", "OTHERHOST", null);
		}

		private static DataSet Host(string manufacturer, string csName, string dnsHostName)
		{
			var host = new DataSet();
			// Table names match the WMI classes queried, and column names the properties read.
			var os = host.Tables.Add("Win32_OperatingSystem");
			os.Columns.AddRange(new[] { new DataColumn("Caption"), new DataColumn("Version"), new DataColumn("Manufacturer"), new DataColumn("CSName") });
			// One row per table, so each query returns a single record.
			os.Rows.Add("Windows Server 2019", "10.0.17763", manufacturer, csName);
			var computer = host.Tables.Add("Win32_ComputerSystem");
			computer.Columns.Add("DNSHostName");
			computer.Rows.Add(dnsHostName);
			return host;
		}

		public static IEnumerable<string> ReadOperatingSystem(IWmiManager manager, WmiRequest request)
		{
			var rows = new List<string>();
			// The reader is disposed once all rows are read.
			using (IDataReader reader = manager.Query(request))
			{
				while (reader.Read())
					rows.Add(WmiReaderHelper.ReadValue<string>(reader, "Caption") + " " + WmiReaderHelper.ReadValue<string>(reader, "Version"));
			}
			return rows;
		}

		private class RedirectingManager : IWmiManager
		{
			private readonly WmiManager host = new WmiManager();

			public WmiConnection OpenConnection(WmiRequest request) { return host.OpenConnection(request); }
			/// <summary>
			/// The single-request query is sent to the first scripted host whatever address was
			/// asked for. The overload that takes a connection passes through unchanged.
			/// </summary>
			public IDataReader Query(WmiRequest request) { request.TargetComputer = "127.0.0.11"; return host.Query(request); }
			public IDataReader Query(WmiRequest request, WmiConnection connection) { return host.Query(request, connection); }
		}

		private static WmiSettings Settings(string ip)
		{
			return new WmiSettings { TargetIP = IPAddress.Parse(ip) };
		}

		[Fact]
		public void PollerReadsTheHostsRows()
		{
			var poller = PollerFactory.GetInstance().CreatePoller("N.Details.WMI.Test");

			var result = (TestResult)poller.DoPoll(new WmiGlobalSettings(), Settings("127.0.0.11"), null, credential);

			Assert.Equal(ResultState.Success, result.Outcome);
			Assert.Equal(new[] { "Windows Server 2019 10.0.17763" }, result.Values);
		}

		[Fact]
		public void HostThatDoesNotAnswerGivesFailedResult()
		{
			var poller = PollerFactory.GetInstance().CreatePoller("N.Details.WMI.Test");

			// No host is scripted at this address, so the poll fails with
			// RPC_S_SERVER_UNAVAILABLE.
			var result = poller.DoPoll(new WmiGlobalSettings(), Settings("127.0.0.19"), null, credential);

			Assert.Equal(ResultState.Failed, result.Outcome);
			Assert.Equal(WmiManager.RPC_S_SERVER_UNAVAILABLE, result.Error.ErrorCode);
		}

		[Fact]
		public void InventoryReadsTheHostsRows()
		{
			var result = (TestInventoryResult)new TestWmiInventory().DoInventory(new WmiGlobalSettings(), Settings("127.0.0.11"), null, credential);

			Assert.Equal(ResultState.Success, result.Outcome);
			Assert.Equal(new[] { "Windows Server 2019 10.0.17763" }, result.Values);
		}

		[Fact]
		public void OnlyAMicrosoftHostValidates()
		{
			// Only the first host validates; the second, with a different manufacturer, returns
			// false.
			Assert.True(WmiHelper.ValidateNode(new WmiGlobalSettings(), Settings("127.0.0.11"), credential, false));
			Assert.False(WmiHelper.ValidateNode(new WmiGlobalSettings(), Settings("127.0.0.12"), credential, false));
			// With the last argument true, a host that does not answer throws
			// WmiHostNotRespondingException.
			Assert.Throws<WmiHostNotRespondingException>(() => WmiHelper.ValidateNode(new WmiGlobalSettings(), Settings("127.0.0.19"), credential, true));
		}

		[Fact]
		public void SysNameComesFromDnsHostNameElseCsName()
		{
			Assert.Equal("winhost.lab", WmiHelper.GetSysName(new WmiGlobalSettings(), Settings("127.0.0.11"), credential));
			// The second host's DNS host name is null, so its CSName value is returned instead.
			Assert.Equal("OTHERHOST", WmiHelper.GetSysName(new WmiGlobalSettings(), Settings("127.0.0.12"), credential));
		}

		[Fact]
		public void NodeChecksQueryThroughTheManagerSet()
		{
			// The manager is static, so the finally block resets it even when an assertion fails,
			// keeping later tests on the default manager.
			WmiHelper.Manager = new RedirectingManager();
			try
			{
				// The address has no host, yet validation succeeds because the redirect answers
				// with the first host's rows.
				Assert.True(WmiHelper.ValidateNode(new WmiGlobalSettings(), Settings("127.0.0.19"), credential, false));
				Assert.Equal("winhost.lab", WmiHelper.GetSysName(new WmiGlobalSettings(), Settings("127.0.0.19"), credential));
			}
			finally
			{
				WmiHelper.Manager = null;
			}
		}
	}
}
