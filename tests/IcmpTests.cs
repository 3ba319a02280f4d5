/*
 * Runs the registered ICMP test poller against the loopback address in two ways. One test sends a
 * real echo through the default manager. The other installs a fake IIcmpManager in the static
 * IcmpHelper.Manager that always times out, then counts attempts and checks the error code.
 * Dispose clears the static manager after every test so the fake never reaches the next one.
 */
using System;
using System.Net;
using ValteMex.Net.ICMP;
using ValteMex.Orion.Pollers.Framework.ICMP;
using Xunit;

namespace ValteMex.Orion.Pollers.Framework.Tests
{
	public class IcmpTests : IDisposable
	{
		private class FakeManager : IIcmpManager
		{
			/// <summary>
			/// Counts echoes so the retry test can check how many attempts were made.
			/// </summary>
			public int Calls;

			public EchoResponse Echo(IPAddress address, EchoRequest requestInfo)
			{
				Calls++;
				// Every echo reports a timeout, so each retry fails as well.
				return new EchoResponse { ErrorCodeEnum = Errors.IP_REQ_TIMED_OUT, ErrorMessage = "TimedOut" };
			}
		}

		public void Dispose()
		{
			// xUnit disposes each test-class instance after its test, so this reset runs after
			// every test.
			IcmpHelper.Manager = null;
		}

		private static TestResult Poll(IcmpGlobalSettings globals)
		{
			var poller = PollerFactory.GetInstance().CreatePoller("N.ResponseTime.ICMP.Test");
			// The poller comes from the factory by type name and gets loopback settings, with null
			// for both of the last two arguments.
			return (TestResult)poller.DoPoll(globals, new IcmpSettings { TargetIP = IPAddress.Loopback }, null, null);
		}

		[Fact]
		public void EchoToLoopbackReturnsItsResponseTime()
		{
			var result = Poll(new IcmpGlobalSettings());

			Assert.Equal(ResultState.Success, result.Outcome);
			// The poller stores Echo's result as text, which must parse as a non-negative number.
			Assert.True(long.Parse(result.Values[0]) >= 0);
		}

		[Fact]
		public void EchoRetriesThenFailsWithTheIcmpErrorCode()
		{
			var manager = new FakeManager();
			IcmpHelper.Manager = manager;

			var result = Poll(new IcmpGlobalSettings { ResponseTimeRetryCount = 2 });

			// A retry count of 2 means one first attempt plus two retries: 1 + 2 = 3 echoes.
			Assert.Equal(3, manager.Calls);
			Assert.Equal(ResultState.Failed, result.Outcome);
			// The failed result keeps the echo's error as code 11010.
			Assert.Equal(11010u, result.Error.ErrorCode);
		}

		[Fact]
		public void ErrorCodesTranslateToTheirMessage()
		{
			Assert.Equal(Core.Strings.Resources.CollectorLIBCODE_MZ0_10, IcmpHelper.TranslateResponseErrorCode(11010));
			// The code 12345 translates to a different resource string from the one for 11010.
			Assert.Equal(Core.Strings.Resources.CollectorLIBCODE_MZ0_21, IcmpHelper.TranslateResponseErrorCode(12345));
		}
	}
}
