/*
 * Builds, sends and checks SNMP queries for pollers through one shared, replaceable query manager.
 * Requests are built from global and node settings plus either v1/v2c community or v3 session
 * credentials. Single gets, batched gets, tolerant gets, subtree walks and table reads then all go
 * through Manager.Query and screen the returned varbinds. Tolerant gets drop OIDs the agent
 * rejects instead of failing. Walks follow GETNEXT or GETBULK from the last returned OID until
 * they leave the subtree, and table reads join several column walks by the index suffix of each
 * OID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ValteMex.Net.SNMP;
using ValteMex.Orion.Core.Models.Credentials;
using ValteMex.Logging;
using ValteMex.Orion.Core.Common;

namespace ValteMex.Orion.Pollers.Framework.SNMP
{
	public class SnmpHelper
	{
		private static readonly Log log = new Log();

		/// <summary>
		/// Override held for the Manager property; it is static, so one assignment applies to every
		/// caller in the process, and assigning null restores the default adapter.
		/// </summary>
		private static ISnmpManager snmpmanager;

		public static ISnmpManager Manager
		{
			get
			{
				if (snmpmanager != null)
					return snmpmanager;
				else
					return SnmpManagerAdapter.Instance;
			}
			set { snmpmanager = value; }
		}

		/// <summary>
		/// Validates SNMP response. If the response is not valid SnmpResponseException is thrown.
		/// </summary>
		/// <param name="response">SNMP response to validate.</param>
		/// <exception cref = "SnmpResponseException">Error occured during SNMP query.</exception>
		public static void ValidateResponse(SNMPResponse response)
		{
			// A nonzero ErrorNumber fails the whole response before any varbind is looked at.
			if (response.ErrorNumber != 0)
				throw new SnmpResponseException(response);

			// Even with no error, a single varbind carrying a no-such-object, no-such-instance,
			// end-of-MIB or null marker fails the whole response.
			foreach (COID oid in response.OIDs)
			{
				if (oid.ValueType == SNMPValueType.SNMPNoSuchObject ||
					oid.ValueType == SNMPValueType.SNMPNoSuchInstance ||
					oid.ValueType == SNMPValueType.SNMPEndOfMibView ||
					oid.ValueType == SNMPValueType.SNMPNull)
				{
					throw new SnmpResponseException(response);
				}
			}
		}

		/// <summary>
		/// Builds a GET request and then fills in community or v3 session data; the overloads
		/// without credentials leave security unset.
		/// </summary>
		public static SNMPRequest GetRequest(SnmpGlobalSettings global, SnmpSettings settings, SnmpCredentials credentials)
		{
			SNMPRequest request = GetRequest(global, settings);
			SetSecuritySettings(request, settings, credentials);
			return request;
		}

		public static SNMPRequest GetRequest(SnmpGlobalSettings global, SnmpSettings settings)
		{
			return GetRequest(global, settings, SNMPQueryType.Get);
		}

		public static SNMPRequest GetRequest(SnmpGlobalSettings global, SnmpSettings settings, SNMPQueryType type)
		{
			return GetRequest(global, settings, type, false);
		}

		/// <summary>
		/// Only GetResponseTime passes true here, and it then returns response.Duration.
		/// </summary>
		private static SNMPRequest GetRequest(SnmpGlobalSettings global, SnmpSettings settings, SNMPQueryType type, bool measureDuration)
		{
			if (global == null)
				throw new ArgumentNullException("global");
			if (settings == null)
				throw new ArgumentNullException("settings");

			SNMPRequest request = new SNMPRequest(measureDuration);
			request.QueryType = type;
			request.SNMPVersion = (int)settings.ProtocolVersion;
			request.TargetPort = settings.AgentPort;
			// RequestTimeout is taken as milliseconds, so 2500 becomes 2.5 seconds; retries also
			// come from the global settings, while version, port and address come from the node.
			request.Timeout = TimeSpan.FromMilliseconds(global.RequestTimeout);
			request.Retries = global.RequestRetries;
			request.IP = settings.TargetIP;
			return request;
		}

		public static void SetSecuritySettings(SNMPRequest request, SnmpSettings settings, SnmpCredentials credentials)
		{
			if (request == null)
				throw new ArgumentNullException("request");
			if (settings == null)
				throw new ArgumentNullException("settings");
			if (credentials == null)
				throw new ArgumentNullException("credentials");

			// None is handled like v1 and v2c; SNMP3 gets a session handle, and any other version
			// leaves the request without security data.
			if (settings.ProtocolVersion == SNMPVersion.SNMP1 ||
				settings.ProtocolVersion == SNMPVersion.SNMP2c ||
				settings.ProtocolVersion == SNMPVersion.None)
			{
				// The credential object must match the version's kind, otherwise
				// InvalidCastException is thrown before anything is set.
				SnmpCredentialsV2 credentialsV2 = credentials as SnmpCredentialsV2;
				if (credentialsV2 == null)
					throw new InvalidCastException("Unable to cast credentials to SnmpCredentialsV2");

				request.Community = credentialsV2.Community;
			}
			else if (settings.ProtocolVersion == SNMPVersion.SNMP3)
			{
				SnmpCredentialsV3 credentialsV3 = credentials as SnmpCredentialsV3;
				if (credentialsV3 == null)
					throw new InvalidCastException("Unable to cast credentials to SnmpCredentialsV3");
				request.SessionHandle = new CV3SessionHandle();
				request.SessionHandle.Username = credentialsV3.UserName;
				// The same AuthenticationPassword text goes into either the password slot or the
				// raw key slot depending on the flag; privacy below works the same way.
				if (credentialsV3.AuthenticationKeyIsPassword)
				{
					request.SessionHandle.AuthPassword = credentialsV3.AuthenticationPassword;
				}
				else
				{
					request.SessionHandle.AuthKey = credentialsV3.AuthenticationPassword;
				}

				if (credentialsV3.PrivacyKeyIsPassword)
				{
					request.SessionHandle.EncryptionPassword = credentialsV3.PrivacyPassword;
				}
				else
				{
					request.SessionHandle.EncryptionKey = credentialsV3.PrivacyPassword;
				}

				// Enum.ToObject converts by numeric value, so the credential enums must use the
				// same numbers as SNMPAuth and SNMPPriv.
				request.SessionHandle.AuthType = (SNMPAuth)Enum.ToObject(typeof(SNMPAuth), (int)credentialsV3.AuthenticationType);
				request.SessionHandle.EncryptionType = (SNMPPriv)Enum.ToObject(typeof(SNMPPriv), (int)credentialsV3.PrivacyType);
				request.SessionHandle.ContextName = credentialsV3.Context;
			}
		}

		public static int GetIndexFromOid(COID oid)
		{
			if (oid == null || string.IsNullOrEmpty(oid.OID))
				throw new ArgumentException("Invalid OID parameter", "oid");

			// The last dotted node is parsed, e.g. "1.3.6.1.2.1.2.2.1.2.7" yields 7; a trailing
			// dot leaves an empty node, and Int32.Parse then throws FormatException.
			string[] oidNodes = oid.OID.Split(new char[] { '.' });
			return Int32.Parse(oidNodes[oidNodes.Length - 1]);
		}

        /// <summary>
        /// Queries the node with GET using the specified settings and performs basic validation. Returns response time and the queried value.
        /// </summary>
        /// <param name="oid">OID of value to query</param>
        /// <param name="globalSettings">Global settings (default settings used for the query).</param>
        /// <param name="nodeSettings">Node settings (override global settings).</param>
        /// <param name="credentials">SNMP credentials used in the query.</param>
        /// <exception cref="ArgumentNullException">If some of the mandatory parameters is not filled in.</exception>
        /// <exception cref="SnmpResponseException">If some validation of SNMP response failed.</exception>
        /// <returns>SNMP response time i.e. the time between sending the query and retrieving the response.</returns>
        public static TimeSpan GetResponseTime(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials, out COID coid)
        {
            if (oid == null)
                throw new ArgumentNullException("oid");

            // Built with duration measuring on, unlike the requests from the public GetRequest
            // overloads.
            SNMPRequest request = SnmpHelper.GetRequest(globalSettings, nodeSettings, SNMPQueryType.Get, true);
            SnmpHelper.SetSecuritySettings(request, nodeSettings, credentials);
            request.OIDs.Add(oid);
            SNMPResponse response = SnmpHelper.Manager.Query(request);
            SnmpHelper.ValidateResponse(response);
            // The single queried varbind is handed out through coid alongside the timing.
            coid = response.OIDs[0];
            return response.Duration;
        }

		public static COID GetOid(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			if (oid == null)
				throw new ArgumentNullException("oid");

			SNMPRequest request = GetRequest(globalSettings, nodeSettings, credentials);
			request.QueryType = SNMPQueryType.Get;
			request.OIDs.Add(oid);

			SNMPResponse response = Manager.Query(request);
			ValidateResponse(response);
			// Returns null rather than throwing when the response does not hold exactly one
			// varbind.
			if (response.OIDs.Count == 1)
				return (response.OIDs[0]);
			else
				return null;
		}

		public static List<COID> GetOids(List<string> oids, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			return GetOidsInternal(oids, SNMPQueryType.Get, globalSettings, nodeSettings, credentials);
		}

		public static List<COID> GetNextOids(List<string> oids, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			return GetOidsInternal(oids, SNMPQueryType.Getnext, globalSettings, nodeSettings, credentials);
		}

		public static List<COID> GetNextOid(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			return GetOidsInternal(new List<string> { oid }, SNMPQueryType.Getnext, globalSettings, nodeSettings, credentials);
		}

		private static List<COID> GetOidsInternal(List<string> oids, SNMPQueryType queryType, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			if (oids == null)
				throw new ArgumentNullException("oids");

			// Security settings are applied once and the query type is then overridden, so GET and
			// GETNEXT share this path.
			SNMPRequest request = GetRequest(globalSettings, nodeSettings, credentials);
			request.QueryType = queryType;
			foreach (string oid in oids)
			{
				request.OIDs.Add(oid);
			}
			SNMPResponse response = Manager.Query(request);
			// The count check runs before ValidateResponse, so a response with missing varbinds
			// raises the Missing OIDs exception even when its error fields are also set.
			if (response.OIDs.Count != oids.Count)
				throw new SnmpResponseException(31002, "Missing OIDs");
			ValidateResponse(response);

			// Results are copied into a new list in response order, one per requested OID.
			List<COID> retval = new List<COID>();
			foreach (COID coid in response.OIDs)
			{
				retval.Add(coid);
			}
			return (retval);
		}

		public static List<COID> TryGetOids(List<string> oids, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			// On v1 each OID is sent in its own GET, so an OID the agent rejects costs only that
			// entry and does not fail the others.
			if (nodeSettings.ProtocolVersion == SNMPVersion.SNMP1)
			{
				if (oids == null)
					throw new ArgumentNullException("oids");
				SNMPResponse response = null;
				List<COID> result = new List<COID>();
				foreach (string oid in oids)
				{
					SNMPRequest request = GetRequest(globalSettings, nodeSettings, credentials);
					request.QueryType = SNMPQueryType.Get;
					request.OIDs.Add(oid);

					response = Manager.Query(request);
					// Error numbers 0, 31002 and 31005 are tolerated; any other one aborts the
					// whole call.
					if (response.ErrorNumber != 0 &&
						response.ErrorNumber != 31002 &&
						response.ErrorNumber != 31005
						)
						throw new SnmpResponseException(response);

					// A varbind is kept only when the agent reported no error status and returned
					// exactly one usable value; otherwise that OID is silently left out of the
					// result.
					if (response.SNMPErrorStatus == 0 &&
						response.OIDs.Count == 1 &&
						response.OIDs[0].ValueType != SNMPValueType.SNMPNoSuchObject &&
						response.OIDs[0].ValueType != SNMPValueType.SNMPNoSuchInstance &&
						response.OIDs[0].ValueType != SNMPValueType.SNMPEndOfMibView &&
						response.OIDs[0].ValueType != SNMPValueType.SNMPNull)
					{
						result.Add(response.OIDs[0]);
					}
				}
				return (result);
			}
			else
				return (TryGetOids_V2_V3(oids, globalSettings, nodeSettings, credentials));
		}

		/// <summary>
		/// Sends all OIDs in one GET. When the agent names a failing OID through a 1-based error
		/// index, that OID is removed and the shrunken request is resent.
		/// </summary>
		private static List<COID> TryGetOids_V2_V3(List<string> oids, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			if (oids == null)
				throw new ArgumentNullException("oids");

			SNMPRequest request = GetRequest(globalSettings, nodeSettings, credentials);
			request.QueryType = SNMPQueryType.Get;
			oids.ForEach((n) => request.OIDs.Add(n));

			SNMPResponse response = null;

			do
			{
				response = Manager.Query(request);

				if (response.ErrorNumber != 0 && response.ErrorNumber != 31002)
					throw new SnmpResponseException(response);

				// No error status, or an error index outside 1..count, ends the retries with the
				// current response as the result.
				if (response.SNMPErrorStatus == 0 || response.SNMPErrorIndex <= 0 || response.SNMPErrorIndex > request.OIDs.Count)
					break;

				// Example: OIDs A, B, C with error index 2 give index 1, so the clone is resent
				// with only A and C.
				int index = response.SNMPErrorIndex - 1;
				// The clone keeps the target and security settings; only its OID list is rebuilt.
				SNMPRequest newRequest = request.Clone();
				newRequest.OIDs.Clear();
				for (int i = 0; i < request.OIDs.Count; i++)
				{
					if (i != index)
						newRequest.OIDs.Add(request.OIDs[i].OID);
				}
				request = newRequest;
			} while (request.OIDs.Count > 0);

			List<COID> requestResult = new List<COID>();
			// Responses are matched to the final request by position, and varbinds with exception
			// markers are skipped. If every OID was removed, this loop adds nothing and the result
			// is empty.
			for (int i = 0; i < request.OIDs.Count; i++)
			{
				COID oid = response.OIDs[i];

				if (oid.ValueType != SNMPValueType.SNMPNoSuchObject &&
					oid.ValueType != SNMPValueType.SNMPNoSuchInstance &&
					oid.ValueType != SNMPValueType.SNMPEndOfMibView &&
					oid.ValueType != SNMPValueType.SNMPNull)
				{
					requestResult.Add(oid);
				}
			}

			return requestResult;
		}

		public static List<COID> GetSubTree(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			// Uses GETBULK unless the node speaks v1, since v1 has no bulk request.
			return GetSubTreeInternal(oid, (nodeSettings.ProtocolVersion != SNMPVersion.SNMP1), globalSettings, nodeSettings, credentials, null);
		}

		public static List<COID> GetSubTree(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials,int maxResults)
		{
			// A maxResults of zero or less means no limit.
			return GetSubTreeInternal(oid, (nodeSettings.ProtocolVersion != SNMPVersion.SNMP1), globalSettings, nodeSettings, credentials, null, maxResults);
		}

		public static List<COID> GetSubTree(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials, Func<COID, bool> stopFunc)
		{
			return GetSubTreeInternal(oid, (nodeSettings.ProtocolVersion != SNMPVersion.SNMP1), globalSettings, nodeSettings, credentials, stopFunc);
		}

		/// <summary>
		/// Forces GETNEXT walking regardless of protocol version.
		/// </summary>
		public static List<COID> GetSubTreeGetNext(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			return GetSubTreeInternal(oid, false, globalSettings, nodeSettings, credentials, null);
		}

		public static List<COID> GetSubTreeGetNext(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials, Func<COID, bool> stopFunc)
		{
			return GetSubTreeInternal(oid, false, globalSettings, nodeSettings, credentials, stopFunc);
		}

		/// <summary>
		/// Forces GETBULK even for v1 nodes; if the first bulk reply errors, GetSubTreeInternal
		/// falls back to GETNEXT.
		/// </summary>
		public static List<COID> GetSubTreeBulk(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{
			return GetSubTreeInternal(oid, true, globalSettings, nodeSettings, credentials, null);
		}

		public static List<COID> GetSubTreeBulk(string oid, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials, Func<COID, bool> stopFunc)
		{
			return GetSubTreeInternal(oid, true, globalSettings, nodeSettings, credentials, stopFunc);
		}

		/// <summary>
		/// Walks the subtree under oid and collects the usable varbinds inside it. The walk ends
		/// when a reply leaves the subtree, reaches end of MIB or repeats an OID, or when stopFunc
		/// returns true or maxResults is reached.
		/// </summary>
		private static List<COID> GetSubTreeInternal(string oid, bool useBulk, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials, Func<COID, bool>stopFunc, int maxResults = 0)
		{
			if (String.IsNullOrEmpty(oid))
				throw new ArgumentNullException("oid");

			// The trailing dot keeps sibling branches out: for "1.3.6.1.2.1.2" the filter
			// "1.3.6.1.2.1.2." rejects "1.3.6.1.2.1.25.1", which a plain prefix test would accept.
			string oidFilter = oid.EndsWith(".", StringComparison.InvariantCulture) ? oid : oid + ".";

			List<COID> results = new List<COID>();

			SNMPRequest request = GetRequest(globalSettings, nodeSettings, credentials);
			request.QueryType = useBulk ? SNMPQueryType.Bulk : SNMPQueryType.Getnext;
			request.OIDs.Add(oid);
			if (useBulk)
				request.MaxReps = globalSettings.MaxReplies;

			// if at least one reply was received with both:
			// non-EndOfMib type, and the oid within the filter
			bool hadValidOid = false;

			// should we stop enumerating?
			bool stopEnumerate = false;

			// did we receive any valid reply to the request?
			bool receivedFirstValidReply = false;

			// used to avoid infinite loops if a misbehaving device keeps
			// returning OIDs that we've already seen before
			bool oidConflict = false;
			HashSet<string> seenOids = new HashSet<string>(StringComparer.Ordinal);
			// Seeding with the filter text marks the dotted root itself as already seen.
			seenOids.Add(oidFilter);

			do
			{
				SNMPResponse response = Manager.Query(request);

				// The fallback restarts the whole walk with GETNEXT and loses nothing, since
				// results only grow after a first valid reply; later errors throw with the results
				// gathered so far inside the exception.
				if (response.ErrorNumber != 0)
				{
					// first request may fail, e.g., for buggy devices who don't like bulk.
					// fall back to GETNEXT (but only if no results were received so far, as we haven't seen
					// what we'd get if we used the GETNEXT approach)
					if (useBulk && !receivedFirstValidReply)
						return GetSubTreeInternal(oid, false, globalSettings, nodeSettings, credentials, stopFunc, maxResults);
					// if we are walking v1, a no-such-name error just marks the end of the subtree
					else if (
						nodeSettings.ProtocolVersion == SNMPVersion.SNMP1 &&
						response.ErrorNumber == 31002)
					{
						return (results);
					}
					else
						throw new SnmpSubTreeResponseException(response, results);
				}

				// From here on an error can no longer trigger the bulk fallback.
				receivedFirstValidReply = true;

				if (response.OIDs.Count <= 0)
					break;

				COID lastOid = null;
				// Starts as the OID that was sent and then tracks the previous varbind, so each
				// varbind is compared with the one before it.
				string requestSubtreeRootOid = request.OIDs.Count > 0 ? request.OIDs[0].OID : null;
				bool wrapDetected = false;

				foreach (COID coid in response.OIDs)
				{
					// A repeated OID ends this batch and, through wrapDetected, the whole walk;
					// end-of-MIB markers are exempt from this check.
					if (seenOids.Contains(coid.OID) && coid.ValueType != SNMPValueType.SNMPEndOfMibView)
					{
						wrapDetected = true;
						log.WarnFormat("OID {0} was already seen in tree, stopped reading to prevent cycles.", coid.OID);
						break;
					}

					seenOids.Add(coid.OID);

					// A non-increasing OID does not stop the walk; it only flags that the results
					// need sorting at the end.
					if ((SNMPHelper.CompareOIDs(coid.OID, requestSubtreeRootOid) < 1) && (coid.ValueType != SNMPValueType.SNMPEndOfMibView))
					{
						//detected wrapping - the new OID is smaller than the request OID
						oidConflict = true;
						log.WarnFormat("OID {0} is not heigher that OID {1}.", coid.OID, requestSubtreeRootOid);
					}

					if (coid.ValueType != SNMPValueType.SNMPEndOfMibView)
					{
						// check to see if we need to stop due to straying outside the requested subtree
						if (coid.OID.StartsWith(oidFilter, StringComparison.InvariantCulture))
						{
							hadValidOid = true;
							// Exception markers inside the subtree still count as valid for
							// continuing and still advance lastOid, but they are not added to
							// results.
							if (coid.ValueType != SNMPValueType.SNMPNoSuchObject &&
								coid.ValueType != SNMPValueType.SNMPNoSuchInstance &&
								coid.ValueType != SNMPValueType.SNMPNull)
							{
								// Once stopEnumerate is true, the short-circuit skips further
								// stopFunc calls, yet the triggering varbind and the rest of the
								// batch are still added to results.
								if (stopFunc != null)
									stopEnumerate = stopEnumerate || stopFunc(coid);
								results.Add(coid);
							}
						}
					}

					lastOid = coid;
					requestSubtreeRootOid = lastOid.OID;

					// Unlike stopFunc, reaching maxResults stops at once, so with maxResults 10 at
					// most 10 varbinds are returned.
					if (maxResults > 0 && results.Count >= maxResults)
					{
						stopEnumerate = true;
						break;
					}
				}

				// hadValidOid is never reset, so it ends the walk only if no varbind so far fell
				// inside the subtree. Otherwise the walk goes on only while the last varbind is
				// inside the subtree and is not end-of-MIB.
				if (wrapDetected || !hadValidOid || lastOid == null ||
					!lastOid.OID.StartsWith(oidFilter, StringComparison.InvariantCulture) || lastOid.ValueType == SNMPValueType.SNMPEndOfMibView)
				{
					break;
				}

				// do another pass through the loop with a new request
				// using the last returned OID
				request.OIDs.Clear();
				// The next request resumes after the last varbind, even one that was left out of
				// results as an exception marker.
				request.OIDs.Add(lastOid.OID);
				if (useBulk)
					request.MaxReps = globalSettings.MaxReplies;

				// The delay applies only between requests, not after a pass in which stopFunc or
				// maxResults ended the walk.
				if (nodeSettings.InterQueryDelayMs > 0 && ! stopEnumerate)
				{
					System.Threading.Thread.Sleep(nodeSettings.InterQueryDelayMs);
				}
			} while (!stopEnumerate);

			// sort ascending when wrapping has been detected
			if (oidConflict)
			{
				// Sorting with the same comparer used for the order check restores ascending OID
				// order.
				results.Sort((a, b) => SNMPHelper.CompareOIDs(a.OID, b.OID));
			}

			return (results);
		}

		public static string CorrectMissingDotInOID(string oid)
		{
			// e.g. "1.3.6" becomes "1.3.6."; a null oid throws NullReferenceException.
			return oid.EndsWith(".") ? oid : oid + ".";
			}

		public static COID[][] GetTable(IEnumerable<string> columnOIDs, SnmpGlobalSettings globalSettings, SnmpSettings nodeSettings, SnmpCredentials credentials)
		{

			// One dictionary per column, keyed by row index text; columnOIDs is enumerated twice,
			// once for Count and once in the loop, so it must yield the same sequence both times.
			Dictionary<string, COID>[] columns = new Dictionary<string, COID>[columnOIDs.Count()];
			SnmpSubTreeResponseException lastException = null;

			int i = 0;
			foreach (string oid in columnOIDs)
			{

				columns[i] = new Dictionary<string, COID>();
			string correctedRootOid = CorrectMissingDotInOID(oid);

				List<COID> subTreeResult = null;
				try
				{
					// Uses the version-based GetSubTree, so columns are walked with bulk requests
					// unless the node speaks v1.
					subTreeResult = GetSubTree(correctedRootOid, globalSettings, nodeSettings, credentials);
				}
				catch (SnmpSubTreeResponseException ex)
				{
					// A failed column keeps its partial rows and walking continues with the next
					// column; only the last failure is remembered.
					subTreeResult = ex.PartialResult;
					lastException = ex;
				}

				if (subTreeResult != null)
				{
					foreach (COID currentOid in subTreeResult)
					{
						// The index is the text after the dotted root: root "1.3.6.1.2.1.2.2.1.2."
						// and OID "1.3.6.1.2.1.2.2.1.2.5" give "5"; a repeated index keeps its
						// first varbind.
						string index = currentOid.OID.Substring(correctedRootOid.Length);
						if (!columns[i].ContainsKey(index))
						{
							columns[i].Add(index, currentOid);
						}
					}
				}
				i++;
			}

			COID[][] results = ComposeGetTableResult(ref columns);

			if (lastException != null)
			{
				// The complete table is built first, so the exception carries every row that was
				// read, with the last column error's number and message.
				throw new SnmpTableResponseException(lastException.ErrorNumber, lastException.Message, results);
			}

			return results;
		}

		/// <summary>
		/// Create a table GetTableResponse where every record has the same index.
		/// Row undefined will be filled in with null where needed.
		/// </summary>
		internal static COID[][] ComposeGetTableResult(ref Dictionary<string, COID>[] oids)
		{
			// Strict greater-than makes the first of equally large columns win; e.g. sizes 3, 5, 4
			// select column 1 and give 5 rows.
			int maxRecords = -1;
			int maxRecordsDictIndex = -1;
			//find the biggest dictionary
			for (int i = 0; i < oids.Length; i++)
			{
				if (oids[i].Count > maxRecords)
				{
					maxRecordsDictIndex = i;
					maxRecords = oids[i].Count;
				}
			}

			// Slot 0 holds the index column, so column j of the result is input dictionary j - 1.
			COID[][] results = new COID[oids.Length + 1][];

			for (int columnIdx = 0; columnIdx <= oids.Length; columnIdx++)
			{
				results[columnIdx] = new COID[maxRecords]; // arrays are initially nulled
			}

			int rowNum = 0;
			// Row order follows the key enumeration of the largest column. Each row's index cell
			// is a synthetic COID whose OID is the index text, with an empty value and SNMPNull
			// type.
			foreach (string index in oids[maxRecordsDictIndex].Keys)
			{
				//set up index column
				results[0][rowNum] = new COID()
				{
					OID = index,
					Value = "",
					ValueType = SNMPValueType.SNMPNull
				};

				//set up rows
				for (int j = 1; j <= oids.Length; j++)
				{
					// A column lacking this index leaves its cell null.
					if (oids[j - 1].ContainsKey(index))
					{
						results[j][rowNum] = oids[j - 1][index];
					}
					//else null - arrays are nulled by default
				}

				rowNum++;
			}
			return results;
		}
	}
}
