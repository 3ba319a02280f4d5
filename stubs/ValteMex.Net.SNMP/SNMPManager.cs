// Stand-in for the maker's ValteMex.Net.SNMP client: each query is handed on to Debian's net-snmp tools
// (snmpget, snmpgetnext, snmpbulkget) and their numeric output is parsed into an SNMPResponse.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace ValteMex.Net.SNMP
{
	public class SNMPManager : IDisposable
	{
		/// <summary>
		/// Error numbers of SNMP error status answers are this base plus the status.
		/// </summary>
		public const uint ErrorStatusBase = 31000;
		public const uint ErrorNoResponse = 31100;
		public const uint ErrorQueryFailed = 31101;

		private static readonly string[] errorStatusNames =
		{
			"noError", "tooBig", "noSuchName", "badValue", "readOnly", "genError", "noAccess", "wrongType", "wrongLength",
			"wrongEncoding", "wrongValue", "noCreation", "inconsistentValue", "resourceUnavailable", "commitFailed",
			"undoFailed", "authorizationError", "notWritable", "inconsistentName"
		};

		private static readonly Regex varbindLine = new Regex(@"^\.?(?<oid>\d+(\.\d+)*) = (?<value>.*)$");
		private static readonly Regex typedValue = new Regex(@"^(?<type>[\w-]+): ?(?<text>.*)$", RegexOptions.Singleline);
		private static readonly Regex errorReason = new Regex(@"Reason: \((?<status>\w+)\)");
		private static readonly Regex failedObject = new Regex(@"Failed object: \.?(?<oid>[\d.]+)");

		public SNMPResponse Query(SNMPRequest request, bool useDefaultInfo)
		{
			var response = new SNMPResponse { IP = request.IP, SNMPVersion = request.SNMPVersion, QueryType = request.QueryType, Timeout = request.Timeout };
			var stopwatch = Stopwatch.StartNew();
			string output, errors;
			try
			{
				using (var process = Process.Start(new ProcessStartInfo(GetToolName(request.QueryType), GetArguments(request))
				{
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true
				}))
				{
					var errorReader = process.StandardError.ReadToEndAsync();
					output = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					errors = errorReader.Result;
				}
			}
			catch (Exception ex)
			{
				output = string.Empty;
				errors = ex.Message;
			}
			if (request.MeasureDuration)
				response.Duration = stopwatch.Elapsed;

			Match reason = errorReason.Match(output + errors);
			if (reason.Success)
			{
				SetErrorStatus(request, response, reason.Groups["status"].Value, failedObject.Match(output + errors));
				return response;
			}

			ParseVarbinds(output, response);
			if (response.OIDs.Count == 0)
			{
				response.ErrorNumber = errors.StartsWith("Timeout", StringComparison.Ordinal) ? ErrorNoResponse : ErrorQueryFailed;
				response.ErrorDescription = errors.Trim();
				CopyRequestOids(request, response);
			}
			return response;
		}

		public void Dispose()
		{
		}

		private static string GetToolName(SNMPQueryType queryType)
		{
			switch (queryType)
			{
				case SNMPQueryType.Getnext:
					return "snmpgetnext";
				case SNMPQueryType.Bulk:
					return "snmpbulkget";
				default:
					return "snmpget";
			}
		}

		private static string GetArguments(SNMPRequest request)
		{
			var args = new List<string>();
			args.Add(request.SNMPVersion == 1 ? "-v1" : request.SNMPVersion == 3 ? "-v3" : "-v2c");
			if (request.SNMPVersion == 3)
				AddSecurityArguments(args, request.SessionHandle);
			else
				args.AddRange(new[] { "-c", request.Community });

			args.AddRange(new[] { "-t", request.Timeout.TotalSeconds.ToString(CultureInfo.InvariantCulture), "-r", request.Retries.ToString(CultureInfo.InvariantCulture), "-On", "-Oe" });
			if (request.QueryType == SNMPQueryType.Bulk)
				args.AddRange(new[] { "-Cn0", "-Cr" + request.MaxReps });
			else
				args.Add("-Cf");

			args.Add(request.IP.AddressFamily == AddressFamily.InterNetworkV6
				? string.Format("udp6:[{0}]:{1}", request.IP, request.TargetPort)
				: string.Format("{0}:{1}", request.IP, request.TargetPort));
			args.AddRange(request.OIDs.Select(n => n.OID.Trim('.')));

			return string.Join(" ", args.Select(n => "\"" + n.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));
		}

		private static void AddSecurityArguments(List<string> args, CV3SessionHandle session)
		{
			bool auth = !string.IsNullOrEmpty(session.AuthPassword) || !string.IsNullOrEmpty(session.AuthKey);
			bool priv = !string.IsNullOrEmpty(session.EncryptionPassword) || !string.IsNullOrEmpty(session.EncryptionKey);

			args.AddRange(new[] { "-u", session.Username, "-l", priv ? "authPriv" : auth ? "authNoPriv" : "noAuthNoPriv" });
			if (auth)
			{
				args.AddRange(new[] { "-a", session.AuthType.ToString() });
				args.AddRange(string.IsNullOrEmpty(session.AuthKey) ? new[] { "-A", session.AuthPassword } : new[] { "-3k", session.AuthKey });
			}
			if (priv)
			{
				args.AddRange(new[] { "-x", session.EncryptionType.ToString() });
				args.AddRange(string.IsNullOrEmpty(session.EncryptionKey) ? new[] { "-X", session.EncryptionPassword } : new[] { "-3K", session.EncryptionKey });
			}
			if (!string.IsNullOrEmpty(session.ContextName))
				args.AddRange(new[] { "-n", session.ContextName });
		}

		private static void SetErrorStatus(SNMPRequest request, SNMPResponse response, string statusName, Match failed)
		{
			int status = Array.IndexOf(errorStatusNames, statusName);
			response.SNMPErrorStatus = status < 0 ? 5 : status;
			response.ErrorNumber = ErrorStatusBase + (uint)response.SNMPErrorStatus;
			response.ErrorDescription = "SNMP error " + statusName;
			if (failed.Success)
			{
				string oid = failed.Groups["oid"].Value;
				response.SNMPErrorIndex = request.OIDs.FindIndex(n => SNMPHelper.CompareOIDs(n.OID, oid) == 0) + 1;
			}
			CopyRequestOids(request, response);
		}

		private static void CopyRequestOids(SNMPRequest request, SNMPResponse response)
		{
			foreach (COID oid in request.OIDs)
				response.OIDs.Add(oid.OID);
		}

		private static void ParseVarbinds(string output, SNMPResponse response)
		{
			var lines = new List<KeyValuePair<string, string>>();
			foreach (string line in output.Split('\n'))
			{
				Match match = varbindLine.Match(line.TrimEnd('\r'));
				if (match.Success)
					lines.Add(new KeyValuePair<string, string>(match.Groups["oid"].Value, match.Groups["value"].Value));
				else if (lines.Count > 0 && line.Length > 0)
					lines[lines.Count - 1] = new KeyValuePair<string, string>(lines[lines.Count - 1].Key, lines[lines.Count - 1].Value + "\n" + line.TrimEnd('\r'));
			}

			foreach (var line in lines)
				response.OIDs.Add(ParseValue(line.Key, line.Value));
		}

		private static COID ParseValue(string oid, string printed)
		{
			var coid = new COID { OID = oid, Value = string.Empty };
			if (printed.StartsWith("No Such Object", StringComparison.Ordinal))
				coid.ValueType = SNMPValueType.SNMPNoSuchObject;
			else if (printed.StartsWith("No Such Instance", StringComparison.Ordinal))
				coid.ValueType = SNMPValueType.SNMPNoSuchInstance;
			else if (printed.StartsWith("No more variables left", StringComparison.Ordinal))
				coid.ValueType = SNMPValueType.SNMPEndOfMibView;
			else if (printed == "NULL")
				coid.ValueType = SNMPValueType.SNMPNull;
			else if (printed == "\"\"")
				SetOctetString(coid, string.Empty);
			else
			{
				Match typed = typedValue.Match(printed);
				string type = typed.Groups["type"].Value;
				string text = typed.Groups["text"].Value;
				switch (type)
				{
					case "STRING":
						SetOctetString(coid, Unquote(text));
						break;
					case "Hex-STRING":
						coid.ValueType = SNMPValueType.SNMPOctetString;
						coid.HexValue = string.Join(" ", text.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries));
						coid.Value = coid.HexValue;
						break;
					case "OID":
						coid.ValueType = SNMPValueType.SNMPObjectIdentifier;
						coid.Value = text.TrimStart('.');
						break;
					case "IpAddress":
						coid.ValueType = SNMPValueType.SNMPIpAddress;
						coid.Value = text;
						break;
					case "INTEGER":
						SetNumber(coid, SNMPValueType.SNMPInteger, text);
						break;
					case "Counter32":
						SetNumber(coid, SNMPValueType.SNMPCounter32, text);
						break;
					case "Gauge32":
						SetNumber(coid, SNMPValueType.SNMPGauge32, text);
						break;
					case "Counter64":
						SetNumber(coid, SNMPValueType.SNMPCounter64, text);
						break;
					case "Timeticks":
						// printed as "(ticks) d:hh:mm:ss.cc"
						SetNumber(coid, SNMPValueType.SNMPTimeTicks, text.TrimStart('('));
						break;
					default:
						coid.ValueType = SNMPValueType.EXCEPTION;
						coid.Value = printed;
						break;
				}
			}
			return coid;
		}

		private static void SetOctetString(COID coid, string value)
		{
			coid.ValueType = SNMPValueType.SNMPOctetString;
			coid.Value = value;
			coid.HexValue = string.Join(" ", Encoding.UTF8.GetBytes(value).Select(n => n.ToString("X2")));
		}

		private static void SetNumber(COID coid, SNMPValueType type, string text)
		{
			string number = new string(text.TakeWhile(n => n == '-' || char.IsDigit(n)).ToArray());
			coid.ValueType = type;
			coid.Value = number;
			coid.NumberValue = decimal.Parse(number, CultureInfo.InvariantCulture);
		}

		private static string Unquote(string text)
		{
			if (text.Length >= 2 && text.StartsWith("\"", StringComparison.Ordinal) && text.EndsWith("\"", StringComparison.Ordinal))
				text = text.Substring(1, text.Length - 2);
			return text.Replace("\\\"", "\"").Replace("\\\\", "\\");
		}
	}
}
