/*
 * Creates pollers by type name. A private provider registers every concrete type that implements
 * IPoller under the PollerType from its description, and the factory base resolves names against
 * that map. CreatePollers filters all registered types with a regex and returns a new instance of
 * each match.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ValteMex.Orion.Pollers.Framework
{
	public class PollerFactory : ObjectTypeFactoryBase<PollerFactory>, IPollerFactory
	{
		private static string IPollerTypeName = typeof (IPoller).FullName;

		public static IPollerFactory GetInstance()
		{
			return (IPollerFactory)_GetInstance();
		}

		public PollerFactory()
			: base(new PollerTypeProvider())
		{
		}

		private class PollerTypeProvider : ObjectTypeProviderBase
		{
			/// <summary>
			/// Finding the identifier builds a temporary poller, so each registered type's
			/// constructor runs once during registration.
			/// </summary>
			protected override string GetTypeIdentifier(Type type)
			{
				var poller = (IPoller)Activator.CreateInstance(type);
				return poller.Description.PollerType;
			}

			protected override bool IsSupportedType(Type type)
			{
				// Matches the interface by its full name instead of by Type identity.
				return type.GetInterface(IPollerTypeName, false) != null;
			}
		}

		public IPoller CreatePoller(string pollerType)
		{
			return (IPoller)CreateObjectInstance(pollerType);
		}

		public IEnumerable<IPoller> CreatePollers(string pollerTypeRegex)
		{
			if (string.IsNullOrEmpty(pollerTypeRegex))
				throw new ArgumentNullException("pollerTypeRegex");

			// IsMatch looks for the pattern anywhere in the name, so "snmp" matches any PollerType
			// containing it in any case. Anchor the pattern with ^ and $ for an exact match.
			var regex = new Regex(pollerTypeRegex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

			var list = new List<IPoller>();
			foreach (var type in GetObjectTypes())
			{
				// Every known type is built on each call, even types that end up not matching.
				var poller = (IPoller)Activator.CreateInstance(type);
				
				if (regex.IsMatch(poller.Description.PollerType))
					list.Add(poller);
			}
			return list;
		}

		public Type GetPollerTypeByName(string pollerType)
		{
			return GetObjectTypeByName(pollerType);
		}
	}
}
