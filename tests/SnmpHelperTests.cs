/*
 * Drives SnmpHelper through a fake manager placed in the static SnmpHelper.Manager. Script gives
 * the first query the first answer, the second query the second answer, and so on. Each request is
 * copied as it arrives, so the tests can check both the OIDs returned and the query type and OIDs
 * that were sent. Dispose hands the default manager back after every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ValteMex.Net.SNMP;
using ValteMex.Orion.Core.Models.Credentials;
using ValteMex.Orion.Pollers.Framework.SNMP;
using Xunit;

namespace ValteMex.Orion.Pollers.Framework.Tests
{
	/// <summary>
	/// Rules of SnmpHelper's walk and TryGetOids against scripted answers of a fake ISnmpManager.
	/// </summary>
	[Collection("SNMP")]
	public class SnmpHelperTests : IDisposable
	{
		/// <summary>
		/// Answers under this root continue a walk; an OID outside it ends the walk, as in the bulk
		/// fallback test.
		/// </summary>
		private const string Root = "1.3.6.1.2.1.1";

		/// <summary>
		/// Entry n is a copy of the n-th query sent, in order.
		/// </summary>
		private readonly List<SNMPRequest> requests = new List<SNMPRequest>();
		private readonly SnmpGlobalSettings globals = new SnmpGlobalSettings();

		private class FakeManager : ISnmpManager
		{
			public Func<SNMPRequest, SNMPResponse> Answer;

			public SNMPResponse Query(SNMPRequest request)
			{
				return Answer(request);
			}
		}

		/// <summary>
		/// The shared "SNMP" collection keeps xUnit from running these tests in parallel with the
		/// agent tests while the static manager is swapped.
		/// </summary>
		public void Dispose()
		{
			SnmpHelper.Manager = null;
		}

		private void Script(params Func<SNMPRequest, SNMPResponse>[] answers)
		{
			SnmpHelper.Manager = new FakeManager
			{
				Answer = request =>
				{
					// A copy keeps each request as it was sent, even if the same object is changed
					// later for the next query.
					requests.Add(request.Clone());
					// The n-th query gets the n-th scripted answer; a query beyond the script
					// throws IndexOutOfRangeException.
					return answers[requests.Count - 1](request);
				}
			};
		}

		private static SNMPResponse Values(params string[] oids)
		{
			var response = new SNMPResponse();
			foreach (string oid in oids)
				response.OIDs.Add(new COID { OID = oid, Value = oid, ValueType = SNMPValueType.SNMPOctetString });
			return response;
		}

		private static SNMPResponse Error(uint errorNumber, int status = 0, int index = 0)
		{
			return new SNMPResponse { ErrorNumber = errorNumber, SNMPErrorStatus = status, SNMPErrorIndex = index };
		}

		private static SnmpSettings Settings(SNMPVersion version)
		{
			return new SnmpSettings { TargetIP = IPAddress.Loopback, ProtocolVersion = version };
		}

		[Fact]
		public void WalkStopsOnARepeatedOid()
		{
			// The second answer repeats .1.0, so the walk ends after two queries and keeps one
			// entry.
			Script(r => Values(Root + ".1.0"), r => Values(Root + ".1.0"));

			var oids = SnmpHelper.GetSubTreeGetNext(Root, globals, Settings(SNMPVersion.SNMP2c), SnmpAgent.Public);

			Assert.Equal(new[] { Root + ".1.0" }, oids.Select(n => n.OID));
			Assert.Equal(2, requests.Count);
		}

		[Fact]
		public void WalkStopsWhereStopFuncSays()
		{
			Script(r => Values(Root + ".1.0"), r => Values(Root + ".2.0"), r => Values(Root + ".3.0"));

			// The stop function matches .2.0, so the third scripted answer is never used.
			var oids = SnmpHelper.GetSubTreeGetNext(Root, globals, Settings(SNMPVersion.SNMP2c), SnmpAgent.Public, n => n.OID == Root + ".2.0");

			// The OID that stops the walk is kept, giving two entries. The second getnext started
			// from .1.0.
			Assert.Equal(2, oids.Count);
			Assert.Equal(Root + ".1.0", requests[1].OIDs[0].OID);
		}

		[Fact]
		public void V1NoSuchNameEndsTheWalk()
		{
			// Error status 2 at index 1 (noSuchName) from an SNMPv1 agent ends the walk without
			// throwing, and the value already read is kept.
			Script(r => Values(Root + ".1.0"), r => Error(31002, 2, 1));

			var oids = SnmpHelper.GetSubTree(Root, globals, Settings(SNMPVersion.SNMP1), SnmpAgent.Public);

			Assert.Equal(new[] { Root + ".1.0" }, oids.Select(n => n.OID));
			// A v1 walk sends only getnext requests.
			Assert.All(requests, n => Assert.Equal(SNMPQueryType.Getnext, n.QueryType));
		}

		[Fact]
		public void WalkErrorAfterValuesKeepsThePartialResult()
		{
			Script(r => Values(Root + ".1.0"), r => Error(31005, 5, 1));

			// On v2c, an error after one value throws SnmpSubTreeResponseException, which carries
			// both the error number and the one OID read so far.
			var ex = Assert.Throws<SnmpSubTreeResponseException>(() => SnmpHelper.GetSubTree(Root, globals, Settings(SNMPVersion.SNMP2c), SnmpAgent.Public));

			Assert.Equal(31005u, ex.ErrorNumber);
			Assert.Single(ex.PartialResult);
		}

		[Fact]
		public void BulkThatFailsFirstFallsBackToGetNext()
		{
			// The bulk request fails with the first answer. The walk then restarts with getnext
			// and stops at the third answer, which lies outside Root.
			Script(r => Error(31005, 5, 1), r => Values(Root + ".1.0"), r => Values("1.3.6.1.2.1.2.1.0"));

			var oids = SnmpHelper.GetSubTreeBulk(Root, globals, Settings(SNMPVersion.SNMP2c), SnmpAgent.Public);

			Assert.Equal(new[] { Root + ".1.0" }, oids.Select(n => n.OID));
			Assert.Equal(new[] { SNMPQueryType.Bulk, SNMPQueryType.Getnext, SNMPQueryType.Getnext }, requests.Select(n => n.QueryType).ToArray());
		}

		[Fact]
		public void TryGetOidsRetriesWithoutTheOidAtTheErrorIndex()
		{
			// The error index counts from 1, so index 2 names .99.0, the second of the three OIDs,
			// and the retry leaves it out.
			Script(r => Error(31002, 2, 2), r => Values(Root + ".5.0", Root + ".6.0"));

			var oids = SnmpHelper.TryGetOids(new List<string> { Root + ".5.0", Root + ".99.0", Root + ".6.0" }, globals, Settings(SNMPVersion.SNMP2c), SnmpAgent.Public);

			Assert.Equal(new[] { Root + ".5.0", Root + ".6.0" }, requests[1].OIDs.Select(n => n.OID));
			Assert.Equal(new[] { Root + ".5.0", Root + ".6.0" }, oids.Select(n => n.OID));
		}

		[Fact]
		public void MissingOrInvalidOidsFailTheQuery()
		{
			// The first answer lacks .6.0; the second returns .6.0 typed NoSuchObject.
			Script(r => Values(Root + ".5.0"), r => new SNMPResponse { OIDs = { new COID { OID = Root + ".6.0", ValueType = SNMPValueType.SNMPNoSuchObject } } });
			var settings = Settings(SNMPVersion.SNMP2c);

			// GetOids consumes the first scripted answer and GetOid the second. Both fail with
			// 31002, and the message names the invalid OID.
			var missing = Assert.Throws<SnmpResponseException>(() => SnmpHelper.GetOids(new List<string> { Root + ".5.0", Root + ".6.0" }, globals, settings, SnmpAgent.Public));
			var invalid = Assert.Throws<SnmpResponseException>(() => SnmpHelper.GetOid(Root + ".6.0", globals, settings, SnmpAgent.Public));

			Assert.Equal(31002u, missing.ErrorNumber);
			Assert.Equal(31002u, invalid.ErrorNumber);
			Assert.Contains(Root + ".6.0", invalid.Message);
		}
	}
}
