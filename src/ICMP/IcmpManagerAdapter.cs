/*
 * Wraps a single ICMP engine instance behind IIcmpManager and hands it out as a lazily created
 * process-wide singleton that forwards Echo calls to the engine.
 */
using System.Net;
using ValteMex.Net.ICMP;
using ValteMex.Orion.Pollers.Framework;
using ValteMex.Logging;

namespace ValteMex.Orion.Pollers.Framework.ICMP
{
	public class IcmpManagerAdapter : IIcmpManager
	{
		private static readonly Log log = new Log();

		private Net.ICMP.ICMP manager;

		private static IIcmpManager adapterInstance;
		private static object _sync = new object();

		private IcmpManagerAdapter()
		{
			manager = new Net.ICMP.ICMP();
		}

		public static IIcmpManager Instance
		{
			get
			{
				// Double-checked locking: the unlocked test skips the lock once the instance
				// exists, and the second test inside the lock stops two racing threads from each
				// creating one.
				if (adapterInstance == null)
				{
					lock(_sync)
					{
						if(adapterInstance == null)
						{
							adapterInstance = new IcmpManagerAdapter();
						}
					}
				}

				return adapterInstance;
			}
		}
		
		public void Dispose()
		{
			manager = null;
		}

		public EchoResponse Echo(IPAddress address, EchoRequest requestInfo)
		{
			return manager.Echo(address, requestInfo);
		}
	}
}
