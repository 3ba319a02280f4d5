/*
 * Keeps a case-insensitive map from identifier to Type for every concrete type that a subclass
 * accepts. The map is filled from all assemblies already loaded when the object is built, and then
 * from each assembly loaded later through the AppDomain event. Subclasses decide which types
 * qualify and what their identifier is. Lookups and listings read the map under the same lock that
 * the loaders write under.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ValteMex.Logging;

namespace ValteMex.Orion.Pollers.Framework
{
	/// <summary>
	/// Base class for all concrete Object Type Providers.
	/// Contains shared logic for type search and filtering
	/// </summary>
	public abstract class ObjectTypeProviderBase : IObjectTypeProvider
	{
		private static Log _log = new Log();

		/// <summary>
		/// Keys ignore case, so "Snmp" and "SNMP" hit the same entry, and a later type with an
		/// equal identifier replaces the earlier one.
		/// </summary>
		private Dictionary<string, Type> _knownTypes = new Dictionary<string, Type>(
			StringComparer.OrdinalIgnoreCase);

		private object _knownTypesLock = new object();

		/// <summary>
		/// The handler is attached before the scan, so assemblies loaded while scanning are also
		/// picked up. A repeated scan of the same assembly only overwrites entries with identical
		/// values.
		/// </summary>
		public ObjectTypeProviderBase()
		{
			AppDomain.CurrentDomain.AssemblyLoad +=
				CurrentDomain_AssemblyLoad;
			_log.Debug("AssemblyLoad event registered");

			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var assembly in assemblies)
				LoadTypesFromAssembly(assembly);
		}

		protected abstract string GetTypeIdentifier(Type type);

		protected abstract bool IsSupportedType(Type type);

		private void LoadTypesFromAssembly(Assembly assembly)
		{
			if (assembly == null)
				throw new ArgumentNullException("assembly");

			IEnumerable<Type> types;

			try
			{
				types = assembly.GetTypes();
				_log.VerboseFormat("Types from '{0}' loaded", assembly.FullName);
			}
			catch (ReflectionTypeLoadException ex)
			{
				foreach (var exs in ex.LoaderExceptions)
					_log.Verbose(
						string.Format("Unable to load all types from '{0}'", assembly.FullName),
						exs);

				var loadedTypes = new List<Type>();

				for (int i = 0; i < ex.Types.Length; i++)
				{
					if (ex.Types[i] != null)
						loadedTypes.Add(ex.Types[i]);
				}

				if (loadedTypes.Count > 0)
				{
					types = loadedTypes;
				}
				else
				{
					return;
				} 
			}
			catch (FileNotFoundException ex)
			{
				_log.Verbose(ex.Message);
				return;
			}
			catch (Exception ex)
			{
				_log.Error(String.Format("Unable to load types from '{0}'", assembly.FullName), ex);
				return;
			}

			// A type is registered only if it is concrete, accepted by the subclass and has a
			// public parameterless constructor. A failure on one type is logged and does not stop
			// the rest.
			foreach (var type in types)
			{
				try
				{
					if (type.IsAbstract)
						continue;

					if (IsSupportedType(type))
					{
						var ctor = type.GetConstructor(Type.EmptyTypes);
						if (ctor == null)
							continue;

						var typeIdentifier = GetTypeIdentifier(type);

						lock (_knownTypesLock)
						{
							_knownTypes[typeIdentifier] = type;
						}
					}
				}
				catch (Exception ex)
				{
					_log.Error(string.Format("Unable to add type to factory, Type = '{0}'",
						type.FullName), ex);
				}
			}
		}

		private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			_log.DebugFormat("Loaded assembly detected, FullName = '{0}'",
				args.LoadedAssembly.FullName);

			LoadTypesFromAssembly(args.LoadedAssembly);
		}

		public IEnumerable<Type> GetObjectTypes()
		{
			lock (_knownTypesLock)
			{
				// Returns a copy taken under the lock, so callers can enumerate while other
				// assemblies are still adding types.
				return new List<Type>(_knownTypes.Values);
			}
		}

		public Type LookupType(string typeIdentifier)
		{
			Type type;

			lock (_knownTypesLock)
			{
				// A missing identifier gives null rather than an exception; a null identifier
				// makes the dictionary throw ArgumentNullException.
				if (_knownTypes.TryGetValue(typeIdentifier, out type))
					return type;
				return null;
			}
		}
	}
}
