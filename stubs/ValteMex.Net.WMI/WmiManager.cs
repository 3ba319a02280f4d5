// Stand-in for the maker's ValteMex.Net.WMI library and the remote Windows host's WMI service, which can't run here:
// WmiManager answers WQL "SELECT p1, p2 FROM Class" queries from a DataSet registered for the target computer.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Management;
using System.Net;
using System.Text.RegularExpressions;

namespace ValteMex.Net.WMI
{
	public interface IWmiManager
	{
		WmiConnection OpenConnection(WmiRequest request);
		IDataReader Query(WmiRequest request);
		IDataReader Query(WmiRequest request, WmiConnection connection);
	}

	public class WmiRequest
	{
		public string TargetComputer { get; set; }
		public NetworkCredential Credential { get; set; }
		public ObjectQuery ObjectQuery { get; set; }
		public int Retries { get; set; }
		public int RetryInterval { get; set; }
		public bool AutoCorrectRDNSInconsistency { get; set; }
	}

	public class WmiConnection
	{
		internal WmiConnection(DataSet host)
		{
			Host = host;
		}

		internal DataSet Host { get; private set; }
	}

	public class WmiExceptionBase : Exception
	{
		public WmiExceptionBase(uint errorNumber, string message)
			: base(message)
		{
			ErrorNumber = errorNumber;
		}

		public uint ErrorNumber { get; private set; }
	}

	public class WmiHostNotRespondingException : WmiExceptionBase
	{
		public WmiHostNotRespondingException(uint errorNumber, string message)
			: base(errorNumber, message)
		{
		}
	}

	public class WmiManager : IWmiManager
	{
		public const uint RPC_S_SERVER_UNAVAILABLE = 0x800706BA;
		public const uint WBEM_E_INVALID_CLASS = 0x80041010;
		public const uint WBEM_E_INVALID_QUERY = 0x80041017;

		/// <summary>
		/// Only a bare SELECT list FROM one class matches this pattern, so a query with a WHERE
		/// clause or any other clause fails here with WBEM_E_INVALID_QUERY, whereas WMI itself
		/// accepts WHERE in WQL.
		/// </summary>
		private static readonly Regex selectQuery = new Regex(@"^\s*SELECT\s+(?<properties>.+?)\s+FROM\s+(?<class>\w+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		/// <summary>
		/// The WMI data of each host by computer name or IP: a table for each WMI class, a column for each property.
		/// </summary>
		public static readonly ConcurrentDictionary<string, DataSet> Hosts = new ConcurrentDictionary<string, DataSet>(StringComparer.OrdinalIgnoreCase);

		public WmiConnection OpenConnection(WmiRequest request)
		{
			DataSet host;
			// Only the computer name is looked up here and the request's Credential is never
			// checked, so a wrong user name or password still gets data, whereas a remote WMI
			// service refuses such a connection with access denied.
			if (!Hosts.TryGetValue(request.TargetComputer, out host))
				throw new WmiHostNotRespondingException(RPC_S_SERVER_UNAVAILABLE, string.Format("The RPC server is unavailable ({0})", request.TargetComputer));

			return new WmiConnection(host);
		}

		public IDataReader Query(WmiRequest request)
		{
			return Query(request, OpenConnection(request));
		}

		public IDataReader Query(WmiRequest request, WmiConnection connection)
		{
			Match match = selectQuery.Match(request.ObjectQuery.QueryString ?? string.Empty);
			if (!match.Success)
				throw new WmiExceptionBase(WBEM_E_INVALID_QUERY, "Invalid query: " + request.ObjectQuery.QueryString);

			string className = match.Groups["class"].Value;
			if (!connection.Host.Tables.Contains(className))
				throw new WmiExceptionBase(WBEM_E_INVALID_CLASS, "Invalid class: " + className);

			DataTable table = connection.Host.Tables[className];
			string[] properties = match.Groups["properties"].Value.Split(',').Select(n => n.Trim()).ToArray();
			if (properties.Length == 1 && properties[0] == "*")
				return table.CreateDataReader();

			string missing = properties.FirstOrDefault(n => !table.Columns.Contains(n));
			if (missing != null)
				throw new WmiExceptionBase(WBEM_E_INVALID_QUERY, string.Format("Invalid property {0} of class {1}", missing, className));

			return table.DefaultView.ToTable(false, properties).CreateDataReader();
		}
	}

	public static class WmiQueryBuilder
	{
		public static ObjectQuery GetSelectQuery(string className, params string[] properties)
		{
			return new ObjectQuery(string.Format("SELECT {0} FROM {1}", string.Join(", ", properties), className));
		}
	}

	public static class WmiReaderHelper
	{
		public static T ReadValue<T>(IDataReader reader, string name)
		{
			object value = reader[name];
			return value is DBNull ? default(T) : (T)value;
		}
	}
}
