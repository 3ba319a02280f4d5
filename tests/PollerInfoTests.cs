/*
 * Checks that PollerInfo.Parse splits a dotted poller type into its four named parts and that
 * ComposeFullName joins them back into the same string.
 */
using System;
using Xunit;

namespace ValteMex.Orion.Pollers.Framework.Tests
{
	public class PollerInfoTests
	{
		[Fact]
		public void ParseSplitsFourPartsAndComposesBack()
		{
			var info = PollerInfo.Parse("N.ResponseTime.ICMP.Native");

			Assert.Equal("N", info.NetObjectType);
			Assert.Equal("ResponseTime", info.ResultType);
			Assert.Equal("ICMP", info.PollingTechnology);
			Assert.Equal("Native", info.PollingMethod);
			Assert.Equal("N.ResponseTime.ICMP.Native", info.ComposeFullName());
		}

		[Fact]
		public void ParseRefusesFewerThanFourParts()
		{
			// Three dot-separated parts are too few, so Parse throws ArgumentException.
			Assert.Throws<ArgumentException>(() => PollerInfo.Parse("N.ResponseTime.ICMP"));
		}
	}
}
