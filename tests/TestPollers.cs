/*
 * Plug-in pollers, inventories, results and settings built on the framework's base classes and
 * used by the other test files. The factory finds the pollers by the PollerType in their
 * Description or base constructor. The SNMP poller runs whatever Query delegate a test has set.
 * The ICMP poller reports one echo. The two WMI classes read the operating system's caption and
 * version through the base class's Manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using ValteMex.Net.SNMP;
using ValteMex.Net.WMI;
using ValteMex.Orion.Pollers.Framework.ICMP;
using ValteMex.Orion.Pollers.Framework.SNMP;
using ValteMex.Orion.Pollers.Framework.WMI;

namespace ValteMex.Orion.Pollers.Framework.Tests
{
	// The pollers a plug-in would write; each test hands in the query its poller runs.

	public class TestResult : PollerResultBase
	{
		/// <summary>
		/// One string per value read, in the order the poll read them.
		/// </summary>
		public List<string> Values = new List<string>();
	}

	public class TestInventoryResult : InventoryResultBase
	{
		public List<string> Values = new List<string>();
	}

	/// <summary>
	/// The fixed contract name and namespace let the configuration XML name this type so
	/// FromXmlString can recreate it.
	/// </summary>
	[DataContract(Name = "TestPollerSettings", Namespace = "http://schemas.example/tests")]
	public class TestPollerSettings : PollerSettingsBase
	{
		[DataMember]
		public string Oid { get; set; }
	}

	public class TestSnmpPoller : SnmpPollerBase
	{
		/// <summary>
		/// Must be set before DoPoll; invoking it while null throws NullReferenceException.
		/// </summary>
		public Func<TestSnmpPoller, IEnumerable<COID>> Query;
		/// <summary>
		/// Holds the duration from the most recent poll, overwritten each time.
		/// </summary>
		public long RecordedTicks;

		public override PollerDescription Description
		{
			// PollerType is the key the factory matches and the tests pass to CreatePoller.
			get { return new PollerDescription { PollerType = "N.Details.SNMP.Test", ResultType = "TestResult" }; }
		}

		protected override PollerResultBase CreateResultInstance()
		{
			return new TestResult();
		}

		protected override PollerResultBase DoPoll(PollerSettingsBase pollerSettings)
		{
			var result = new TestResult { Outcome = ResultState.Success };
			foreach (COID oid in Query(this))
				result.Values.Add(oid == null ? null : oid.Value);
			return result;
		}

		protected override void RecordDuration(long elapsedTicks)
		{
			RecordedTicks = elapsedTicks;
		}
	}

	public class TestSnmpInventory : SnmpInventoryBase
	{
		protected override InventoryResultBase CreateResultInstance()
		{
			return new TestInventoryResult();
		}

		protected override InventoryResultBase DoInventory(InventorySettingsBase inventorySettings)
		{
			var result = new TestInventoryResult { Outcome = ResultState.Success };
			// The inventory walks the system subtree and keeps each value in walk order.
			foreach (COID oid in GetSubTree("1.3.6.1.2.1.1"))
				result.Values.Add(oid.Value);
			return result;
		}
	}

	public class TestIcmpPoller : IcmpPollerBase
	{
		public override PollerDescription Description
		{
			get { return new PollerDescription { PollerType = "N.ResponseTime.ICMP.Test", ResultType = "TestResult" }; }
		}

		protected override PollerResultBase CreateResultInstance()
		{
			return new TestResult();
		}

		protected override PollerResultBase DoPoll(PollerSettingsBase pollerSettings)
		{
			var result = new TestResult { Outcome = ResultState.Success };
			// Echo's result is stored as text; the loopback test parses it back as a number.
			result.Values.Add(Echo().ToString());
			return result;
		}
	}

	public class TestWmiPoller : WmiPollerBase
	{
		public TestWmiPoller()
			: base("N.Details.WMI.Test", "TestResult")
		{
		}

		protected override PollerResultBase CreateResultInstance()
		{
			return new TestResult();
		}

		protected override PollerResultBase DoPoll(PollerSettingsBase pollerSettings)
		{
			var result = new TestResult { Outcome = ResultState.Success };
			// Selects Caption and Version from Win32_OperatingSystem through the base class's
			// Manager and reads the rows with the shared helper in WmiTests.
			result.Values.AddRange(WmiTests.ReadOperatingSystem(Manager, CreateWmiRequest(WmiQueryBuilder.GetSelectQuery("Win32_OperatingSystem", "Caption", "Version"))));
			return result;
		}
	}

	public class TestWmiInventory : WmiInventoryBase
	{
		protected override InventoryResultBase CreateResultInstance()
		{
			return new TestInventoryResult();
		}

		protected override InventoryResultBase DoInventory(InventorySettingsBase inventorySettings)
		{
			var result = new TestInventoryResult { Outcome = ResultState.Success };
			result.Values.AddRange(WmiTests.ReadOperatingSystem(Manager, CreateWmiRequest(WmiQueryBuilder.GetSelectQuery("Win32_OperatingSystem", "Caption", "Version"))));
			return result;
		}
	}
}
