/*
 * Runs WMI queries against a node through a replaceable manager and builds requests from global
 * settings, node settings and a username/password credential. ValidateNode reads the operating
 * system's manufacturer or version to decide whether the node answers WMI as a Windows host.
 * GetSysName asks for the DNS host name first and falls back to the OS computer name. Both swallow
 * and log query failures, except that ValidateNode can rethrow them on request. The query path
 * used by GetSysName sets no retries.
 */
using System;
using System.Data;
using System.Management;
using System.Net;
using ValteMex.Common.Net;
using ValteMex.Logging;
using ValteMex.Net.WMI;
using ValteMex.Orion.Common;
using ValteMex.Orion.Core.SharedCredentials.Credentials;

// ReSharper disable once CheckNamespace
namespace ValteMex.Orion.Pollers.Framework.WMI
{
	public class WmiHelper
	{
		private static readonly Log log = new Log();
		
		const string WMI_EXCEPTION_MESSAGE = "ValidateWmiNode encountered a WmiException while validating Wmi node";
		const string UNKNOWN_EXCEPTION_MESSAGE = "ValidateWmiNode encountered an unkown exception while validating Wmi node" ;

		private static IWmiManager wmimanager;

		/// <summary>
		/// A static override replaces the shared adapter for all callers until it is set back to
		/// null.
		/// </summary>
		public static IWmiManager Manager
		{
			get
			{
				return wmimanager ?? WmiManagerAdapter.Instance;
			}
			set
			{
				wmimanager = value;
			}
		}

		/// <summary>
		/// Returns null in two cases: a null credential, which logs a warning, and an empty
		/// username, which logs nothing. Callers then get a request with no credential.
		/// </summary>
		public static NetworkCredential GetNetworkCredential(UsernamePasswordCredential wmiCred)
		{
			if (wmiCred != null)
			{
				if (!String.IsNullOrEmpty(wmiCred.Username))
					return NetworkCredentialHelper.GetNetworkCredential(wmiCred.Username, wmiCred.Password);
			}
			else
				log.Warn("WmiHelper.GetNetworkCredential WmiCredential was null");

			return null;
		}

		public static IDataReader Query(WmiRequest request)
		{
			return Manager.Query(request);
		}

		/// <summary>
		/// The retry count, retry interval and RDNS correction come from the global settings; the
		/// target is the node's IP as text.
		/// </summary>
		public static WmiRequest CreateWmiRequest(ObjectQuery query, WmiGlobalSettings globalSettings, WmiSettings settings, UsernamePasswordCredential wmiCredential)
		{
			if (query == null)
				throw new ArgumentNullException("query");

			if (globalSettings == null)
				throw new ArgumentNullException("globalSettings");

			if (settings == null)
				throw new ArgumentNullException("settings");

			if (wmiCredential == null)
				throw new ArgumentNullException("wmiCredential");

			var request = new WmiRequest()
							{
								TargetComputer = settings.TargetIP.ToString(),
								Credential = GetNetworkCredential(wmiCredential),
								ObjectQuery = query,
								Retries = globalSettings.WmiRetries,
								RetryInterval = globalSettings.WmiRetryInterval,
                                AutoCorrectRDNSInconsistency = globalSettings.WmiAutoCorrectRDNSInconsistency
							};

			log.DebugFormat("CreateWmiRequest Request:{0}", request);
			return request;
		}

		/// <summary>
		/// Goes through rows until one decides. A non-empty Manufacturer containing "Microsoft" or
		/// "Windows", in any case, validates the node. Any other non-empty Manufacturer skips the
		/// row, even if it has a version. An empty Manufacturer with a non-empty Version decides by
		/// the version check.
		/// </summary>
		public static bool ValidateNode(WmiGlobalSettings globalSettings, WmiSettings settings, UsernamePasswordCredential wmiCredential, bool reThrowException)
		{
			if (globalSettings == null)
				throw new ArgumentNullException("globalSettings");

			if(settings == null)
				throw new ArgumentNullException("settings");

			if (wmiCredential == null)
				throw new ArgumentNullException("wmiCredential");

			bool validated = false;

			try
			{
				log.Verbose("Preparing Wmi Request");
                var query = WmiQueryBuilder.GetSelectQuery("Win32_OperatingSystem", "Manufacturer", "Version");
				WmiRequest request = CreateWmiRequest(query, globalSettings, settings, wmiCredential);
				
				log.Verbose("Calling Host With Query");
				var manager = Manager;
				using (IDataReader reader = manager.Query(request))
				{
					log.Verbose("Reading results from Host");
					while (reader.Read())
					{
						var manufacturer = WmiReaderHelper.ReadValue<string>(reader, "Manufacturer");
						var version = WmiReaderHelper.ReadValue<string>(reader, "Version");

						if (!String.IsNullOrEmpty(manufacturer))
						{
							if ((manufacturer.IndexOf("Microsoft", StringComparison.OrdinalIgnoreCase) == -1) &&
								(manufacturer.IndexOf("Windows", StringComparison.OrdinalIgnoreCase) == -1))
							{
								continue; //cannot be a windows host
							}

							validated = true;
							break;
						}

						if (!String.IsNullOrEmpty(version))
						{
							// A version string that Version cannot parse throws here and lands in
							// the catch below, which leaves validated false.
							var osVersion = new Version(version);
							validated = OSVersionHelper.IsWindows2000OrAbove(osVersion);
							break;
						}
					}
				}
				log.Verbose("End Reading results from Host");
			}
			catch (WmiExceptionBase ex)
			{
				if(reThrowException)
					throw;
				log.Error(WMI_EXCEPTION_MESSAGE, ex);
			}
			catch (Exception ex)
			{
				if (reThrowException)
					throw;
				log.Error(UNKNOWN_EXCEPTION_MESSAGE, ex);
			}

			log.DebugFormat(validated ? "Node:{0} validated as WMI capable!" : "Unable to Validate Node:{0} as WMI capable!", settings.TargetIP);

			return validated;
		}

		/// <summary>
		/// Tries two class and property pairs in order and returns the first non-empty value. If
		/// both are empty or fail, it returns null.
		/// </summary>
		public static string GetSysName(WmiGlobalSettings globalSettings, WmiSettings settings, UsernamePasswordCredential wmiCredential)
		{
			if (globalSettings == null)
				throw new ArgumentNullException("globalSettings");

			if (settings == null)
				throw new ArgumentNullException("settings");

			if (wmiCredential == null)
				throw new ArgumentNullException("wmiCredential");

			log.DebugFormat("Sending WmiQuery for DNShostname IP [{0}]", settings.TargetIP);
			string sysname = QueryWMI(globalSettings, settings, wmiCredential, "win32_computersystem", "DNShostname");
			if (!String.IsNullOrEmpty(sysname))
			{
				return sysname;
			}
			log.Debug("DNShostname query failed, sending query for CSName");
			sysname = QueryWMI(globalSettings, settings, wmiCredential, "Win32_OperatingSystem", "CSName");
			if (!String.IsNullOrEmpty(sysname))
			{
				return sysname;
			}
			log.DebugFormat("Unable to retrieve sysname on {0}", settings.TargetIP);
			return null;
		}

		/// <summary>
		/// Builds its own request without retries or retry interval and reads the credential
		/// directly. It returns the property of the first row only, and returns null on no rows or
		/// any exception, which is logged at debug level.
		/// </summary>
		private static string QueryWMI(WmiGlobalSettings globalSettings, WmiSettings settings, UsernamePasswordCredential wmiCredential, string className, string properyName)
		{
			log.DebugFormat("Sending WmiQuery for IP [{0}]", settings.TargetIP);
		    
            try
			{
				var query = WmiQueryBuilder.GetSelectQuery(className, properyName);

				var request = new WmiRequest
				{
					Credential = NetworkCredentialHelper.GetNetworkCredential(wmiCredential.Username, wmiCredential.Password),
					TargetComputer = settings.TargetIP.ToString(),
					ObjectQuery = query,
                    AutoCorrectRDNSInconsistency = globalSettings.WmiAutoCorrectRDNSInconsistency
				};

				var manager = Manager;
				using (IDataReader dr = manager.Query(request))
				{
					while (dr.Read())
					{
						var value = WmiReaderHelper.ReadValue<string>(dr, properyName);
						log.DebugFormat("Recieved property {0} = [{1}] for IP [{2}]", properyName, value, settings.TargetIP);
						return value;
					}
				}
			}
			catch (WmiExceptionBase ex)
			{
				log.Debug(WMI_EXCEPTION_MESSAGE, ex);
			}
			catch (Exception ex)
			{
				log.Debug(UNKNOWN_EXCEPTION_MESSAGE, ex);
			}

			log.DebugFormat("Query failed for {0}.{1} on {2}", className, properyName, settings.TargetIP);
			return null;
		}
	}
}
