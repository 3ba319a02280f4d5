/*
 * Tests for poller lookup, host name resolution, per-poller state, configuration serialization and
 * result formatting, each class building its own objects. The poller tests share the factory
 * singleton from PollerFactory.GetInstance. They check that poller types match whatever their
 * case, that regular expressions select several types at once, and that a poller compiled and
 * loaded while the tests run is found too. The other classes each test one service or model in
 * isolation. None of them use a network agent, apart from the real name lookups of localhost.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.CSharp;
using ValteMex.Orion.Core.Common.Models;
using ValteMex.Orion.Core.Models.Credentials;
using ValteMex.Orion.Pollers.Framework.ICMP;
using ValteMex.Orion.Pollers.Framework.SNMP;
using Xunit;

namespace ValteMex.Orion.Pollers.Framework.Tests
{
	public class PollerFactoryTests
	{
		[Fact]
		public void FindsPollersByTypeCaseInsensitively()
		{
			// Type names match without regard to case, so "n.details.snmp.TEST" still yields the
			// TestSnmpPoller registered as "N.Details.SNMP.Test".
			var factory = PollerFactory.GetInstance();

			Assert.IsType<TestSnmpPoller>(factory.CreatePoller("n.details.snmp.TEST"));
			Assert.Equal(typeof(TestIcmpPoller), factory.GetPollerTypeByName("N.ResponseTime.ICMP.Test"));
			// CreatePollers takes a regular expression, also matched without regard to case:
			// lowercase "test$" selects both "N.Details" test pollers but not the ICMP
			// "N.ResponseTime" one. Ordering by class name makes the comparison independent of
			// discovery order.
			Assert.Equal(new[] { typeof(TestSnmpPoller), typeof(TestWmiPoller) },
				factory.CreatePollers(@"^N\.Details\..*\.test$").Select(n => n.GetType()).OrderBy(n => n.Name));
		}

		[Fact]
		public void UnknownPollerTypeIsNotFound()
		{
			var factory = PollerFactory.GetInstance();

			// A type with no registered poller throws KeyNotFoundException rather than returning
			// null.
			Assert.Throws<KeyNotFoundException>(() => factory.CreatePoller("N.Unknown.SNMP.Test"));
		}

		[Fact]
		public void FindsPollersOfAssembliesLoadedLater()
		{
			// The factory is fetched before the new assembly exists, so the lookup at the end
			// shows that assemblies loaded later are still searched.
			var factory = PollerFactory.GetInstance();
			string source = @"
				using ValteMex.Orion.Pollers.Framework;
				public class LatePoller : ValteMex.Orion.Pollers.Framework.ICMP.IcmpPollerBase
				{
					public override PollerDescription Description { get { return new PollerDescription { PollerType = ""N.Late.ICMP.Test"" }; } }
					protected override PollerResultBase CreateResultInstance() { return null; }
					protected override PollerResultBase DoPoll(PollerSettingsBase pollerSettings) { return null; }
				}";
			// The compiled poller needs the framework assembly holding PollerBase and the assembly
			// of Log as references. A GUID in the output name gives each run a fresh file in the
			// temp directory.
			var parameters = new CompilerParameters(new[] { "System.dll", typeof(PollerBase).Assembly.Location, typeof(ValteMex.Logging.Log).Assembly.Location },
				Path.Combine(Path.GetTempPath(), "LatePoller" + Guid.NewGuid().ToString("N") + ".dll"));
			CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
			// Joining the compiler errors into the assertion message shows why a failed build
			// failed.
			Assert.False(compiled.Errors.HasErrors, string.Join("\n", compiled.Errors.Cast<CompilerError>()));

			// Loading the compiled file into the app domain is what lets the factory resolve
			// "N.Late.ICMP.Test" on the next line.
			Assembly.LoadFrom(parameters.OutputAssembly);

			Assert.Equal("LatePoller", factory.CreatePoller("N.Late.ICMP.Test").GetType().Name);
		}
	}

	public class AddressResolutionTests
	{
		private readonly IAddressResolutionService service = new AddressResolutionService();

		[Fact]
		public void NameResolvesToPreferredFamily()
		{
			// With family argument 4, "localhost" comes back as the IPv4 loopback address.
			Assert.Equal(IPAddress.Loopback, service.LookupAddress("localhost", IPAddress.Any, 4));
		}

		[Fact]
		public void AddressResolvesToName()
		{
			// The reverse lookup of the loopback address returns the name "localhost".
			Assert.Equal("localhost", service.LookupName(IPAddress.Loopback, "current", false));
		}

		[Fact]
		public void EmptyHostnameKeepsCurrentAddress()
		{
			var current = IPAddress.Parse("192.0.2.7");
			// Assert.Same shows that an empty host name hands back the very instance passed as the
			// current address, not a re-parsed copy.
			Assert.Same(current, service.LookupAddress("", current, 4));
		}
	}

	public class PollerStateTests
	{
		// The engine hands a poller its state container; this one keeps it in memory.
		private class MemoryStateService : IPollerStateService
		{
			/// <summary>
			/// Stays null until a writer stream is disposed; null stands for "no state saved yet".
			/// </summary>
			private byte[] data;

			public Stream OpenRead()
			{
				// Each read gets a read-only stream over the saved bytes, or null when nothing was
				// saved.
				return data == null ? null : new MemoryStream(data, false);
			}

			public Stream OpenWrite()
			{
				// Each write goes to a new buffer that replaces the saved bytes only when the
				// stream is disposed.
				return new SavingStream(this);
			}

			public void Clear()
			{
				data = null;
			}

			private class SavingStream : MemoryStream
			{
				private readonly MemoryStateService owner;

				public SavingStream(MemoryStateService owner)
				{
					this.owner = owner;
				}

				protected override void Dispose(bool disposing)
				{
					// Copies the written bytes to the owner before the base class disposes the
					// stream, so the state counts as saved when the writer is disposed.
					owner.data = ToArray();
					base.Dispose(disposing);
				}
			}
		}

		[Fact]
		public void StateSetInOneCycleIsReadInTheNext()
		{
			IPollerStateService state = new MemoryStateService();
			// Nothing has been saved, so OpenRead returns null and GetState gives back the
			// fallback value -1.
			Assert.Equal(-1L, state.GetState(-1L));

			state.SetState(new List<long> { 42, 7 });

			// Reading back with a null fallback returns the saved list, compared element by
			// element.
			Assert.Equal(new List<long> { 42, 7 }, state.GetState<List<long>>(null));
		}
	}

	public class PollerConfigurationTests
	{
		[Fact]
		public void ConfigurationWithPluginSettingsSurvivesXmlRoundTrip()
		{
			// The settings are the plug-in type TestPollerSettings, so the round trip must restore
			// that concrete type and not just the base class.
			var configuration = new PollerConfiguration
			{
				Assignment = new PollerAssignment { PollerType = "N.Details.SNMP.Test", NetObjectType = "N", NetObjectID = 12 },
				Settings = new TestPollerSettings { Oid = "1.3.6.1.2.1.1.5.0" },
				SettingID = 3
			};

			var copy = PollerConfiguration.FromXmlString(configuration.ToXmlString());

			Assert.Equal("N.Details.SNMP.Test", copy.Assignment.PollerType);
			Assert.Equal(12, copy.Assignment.NetObjectID);
			// IsType checks the exact type, which the DataContract name and namespace on
			// TestPollerSettings allow the XML reader to recreate.
			Assert.Equal("1.3.6.1.2.1.1.5.0", Assert.IsType<TestPollerSettings>(copy.Settings).Oid);
			Assert.Equal(3, copy.SettingID);
		}

		[Fact]
		public void SnmpSettingsKeepTheirAddressThroughXmlAndClones()
		{
			// An IPv6 address checks that TargetIP survives the round trip for a family other than
			// IPv4.
			var settings = new SnmpSettings { TargetIP = IPAddress.Parse("::1"), AgentPort = 16161, ProtocolVersion = SNMPVersion.SNMP3, InterQueryDelayMs = 50 };

			// Serializing through SettingsBase makes the XML carry the derived type; "as" yields
			// the SnmpSettings copy.
			var copy = Orion.Common.ContractSerializer.FromXmlString<SettingsBase>(Orion.Common.ContractSerializer.ToXmlString<SettingsBase>(settings)) as SnmpSettings;
			var moved = settings.CloneWithDifferentIp(IPAddress.Loopback);
			// Clone is typed as the base class, hence the cast back to IcmpSettings.
			var clone = (IcmpSettings)new IcmpSettings { TargetIP = IPAddress.Loopback }.Clone();

			Assert.Equal(settings.TargetIP, copy.TargetIP);
			Assert.Equal(16161, copy.AgentPort);
			// InterQueryDelayMs was 50 but comes back 0, so the XML round trip does not carry that
			// field. AgentPort and TargetIP do survive.
			Assert.Equal(0, copy.InterQueryDelayMs);
			Assert.Equal(IPAddress.Loopback, moved.TargetIP);
			// CloneWithDifferentIp replaces only the address; the SNMPv3 protocol version is kept.
			Assert.Equal(SNMPVersion.SNMP3, moved.ProtocolVersion);
			Assert.Equal(IPAddress.Loopback, clone.TargetIP);
		}
	}

	public class PollerResultWrapperTests
	{
		/// <summary>
		/// A failed result with error 31002 under one assignment is shared by both format tests.
		/// </summary>
		private readonly PollerResultWrapper wrapper = new PollerResultWrapper
		{
			PollerAssignment = new PollerAssignment { PollerType = "N.Details.SNMP.Test", NetObjectType = "N", NetObjectID = 12 },
			PollerResult = new TestResult { Outcome = ResultState.Failed, Error = new ResultError(31002, "Missing OIDs") }
		};

		[Fact]
		public void SpecifiersPrintAssignmentNetObjectOutcomeAndError()
		{
			// Each specifier letter adds its fields in the order given: p the poller type, n the
			// net object as type:id, o the outcome, e both error code and message. The error code
			// prints in hexadecimal, so 31002 becomes 791A.
			Assert.Equal("PollerType=N.Details.SNMP.Test, NetObject=N:12, Outcome=Failed, ErrorCode=791A, ErrorMessage=Missing OIDs",
				wrapper.ToString("pnoe", null));
			Assert.Equal("NetObject=N:12", wrapper.ToString("n", null));
		}

		[Fact]
		public void GeneralOrUnknownFormatPrintsEverything()
		{
			string all = "PollerResultWrapper: PollerType=N.Details.SNMP.Test, NetObject=N:12 ErrorCode=791A, ErrorMessage=Missing OIDs";
			// No format, the "G" format and a string with an unknown letter ("x" in "px") all give
			// the same full text, prefixed with the class name.
			Assert.Equal(all, wrapper.ToString());
			Assert.Equal(all, wrapper.ToString("G", null));
			Assert.Equal(all, wrapper.ToString("px", null));
		}
	}
}
