using System;
using System.Collections.Generic;
using ValteMex.Logging;

namespace ValteMex.Orion.Pollers.Framework
{
	/// <summary>
	/// Base lass that contains shared logic for concrete object factories
	/// </summary>
	/// <typeparam name="TFactoryType"></typeparam>
	public abstract class ObjectTypeFactoryBase<TFactoryType> : IObjectTypeFactory
		where TFactoryType : IObjectTypeFactory, new()
	{
		private static Log _log = new Log();
		private static object _instanceLock = new object();
		private static IObjectTypeProvider mockProvider;
		private static IObjectTypeFactory _instance;

		private IObjectTypeProvider typeProvider;

		protected static IObjectTypeFactory _GetInstance()
		{
			// Static fields are separate per closed generic type, so each TFactoryType gets its
			// own singleton. The outer check skips the lock once it exists.
			if (_instance == null)
			{
				lock (_instanceLock)
				{
					if (_instance == null)
						_instance = new TFactoryType();
				}
			}

			return _instance;
		}

		private IObjectTypeProvider TypeProvider
		{
			get
			{
				// A mock provider overrides every instance for this TFactoryType, including an
				// already built singleton, until it is set back to null.
				if (mockProvider != null)
					return mockProvider;

				return typeProvider;
			}
		}

		public static IObjectTypeProvider MockTypeProvider
		{
			get { return mockProvider; }
			set { mockProvider = value; }
		}

		/// <summary>
		/// Internal constructor to be used by derived factories
		/// </summary>
		/// <param name="provider">Provider with known types</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="provider"/> is <c>null</c></exception>
		protected ObjectTypeFactoryBase(IObjectTypeProvider provider)
		{
			// The provider is fixed at construction and never replaced, apart from the mock
			// override.
			if (provider == null)
				throw new ArgumentNullException("provider");

			typeProvider = provider;
		}

		/// <summary>
		/// Creates an instance of object with <paramref name="typeIdentifier"/>
		/// If type not found, then exception is thrown
		/// </summary>
		/// <exception cref="KeyNotFoundException">
		/// Thrown when type with <paramref name="typeIdentifier"/> not found
		/// </exception>
		public object CreateObjectInstance(string typeIdentifier)
		{
			// An empty identifier is rejected with ArgumentNullException, the same as null.
			if (string.IsNullOrEmpty(typeIdentifier))
				throw new ArgumentNullException("typeIdentifier");

			var type = TypeProvider.LookupType(typeIdentifier);

			// Providers derived from ObjectTypeProviderBase register only types with a public
			// parameterless constructor, which this call needs.
			if (type != null)
				return Activator.CreateInstance(type);

			_log.ErrorFormat("Unable to find type identifier '{0}' in list of {1} known types",
			                 typeIdentifier, typeof (TFactoryType).FullName);

			throw new KeyNotFoundException(string.Format(
				"Unable to find type {0}", typeIdentifier));
		}

		/// <summary>
		/// Gets a System.Type by <paramref name="typeIdentifier"/>
		/// </summary>
		/// <exception cref="KeyNotFoundException">
		/// Thrown when type with <paramref name="typeIdentifier"/> not found
		/// </exception>
		public Type GetObjectTypeByName(string typeIdentifier)
		{
			// An unknown identifier returns whatever the provider returns, which is null for
			// ObjectTypeProviderBase. Nothing is thrown here.
			if (string.IsNullOrEmpty(typeIdentifier))
				throw new ArgumentNullException("typeIdentifier");

			return TypeProvider.LookupType(typeIdentifier);
		}

		/// <summary>
		/// Gets all known types, supported by current factory
		/// </summary>
		public IEnumerable<Type> GetObjectTypes()
		{
			return TypeProvider.GetObjectTypes();
		}
	}
}
