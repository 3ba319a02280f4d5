/*
 * A lazily created, process-wide singleton that wraps one SNMPManager behind ISnmpManager.
 * Synchronous queries pass straight through; when debug logging is on, a one-line dump of each
 * request and response is logged. Async querying is not supported, and Dispose releases the
 * wrapped manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ValteMex.Logging;
using ValteMex.Net.SNMP;
using System.Text;
using System.Threading.Tasks;

namespace ValteMex.Orion.Pollers.Framework.SNMP
{
    public class SnmpManagerAdapter : ISnmpManager, IDisposable
    {
        static private readonly Log log = new Log();

        private SNMPManager manager;

        private static ISnmpManager adapterInstance;
        private static object _sync = new Object();

        private SnmpManagerAdapter()
        {
            this.manager = new SNMPManager();
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists. The
        /// inner test stops two threads that both passed the outer test from each building an
        /// adapter and a manager.
        /// </summary>
        public static ISnmpManager Instance
        {
            get
            {
                if (adapterInstance == null)
                {
                    lock (_sync)
                    {
                        if (adapterInstance == null)
                        {
                            adapterInstance = new SnmpManagerAdapter();
                        }
                    }
                }

                return adapterInstance;
            }
        }
        public ValteMex.Net.SNMP.SNMPResponse Query(ValteMex.Net.SNMP.SNMPRequest request)
        {
            // This overload passes false for useDefaultInfo.
            return Query(request, false);
        }

        public ValteMex.Net.SNMP.SNMPResponse Query(ValteMex.Net.SNMP.SNMPRequest request, bool useDefaultInfo)
        {
            // The dumps are built only when debug logging is on, so normal polling pays no
            // string-building cost.
            if (log.IsDebugEnabled)
                log.DebugFormat("in-{0}", DumpRequestToString(request, true));

            var result = manager.Query(request, useDefaultInfo);

            if (log.IsDebugEnabled)
                log.DebugFormat("out-{0}", DumpRequestToString(result, false));

            return result;
        }

        public Task<SNMPResponse> QueryAsync(SNMPRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds one tab-separated line. With input true it lists only the OIDs. With input false
        /// it also adds SNMP error status and index, plus each OID's type, value, numeric value and
        /// hex value. Entries are separated by '|'.
        /// </summary>
        private string DumpRequestToString(SNMPRequestBase request, bool input)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("ip: {0}\t", request.IP);
            sb.AppendFormat("version: {0}\t", request.SNMPVersion);
            sb.AppendFormat("queryType: {0}\t", request.QueryType);
            sb.AppendFormat("timeout: {0}\t", request.Timeout);
            sb.AppendFormat("error: {0}\t", request.ErrorNumber);
            if (!input)
                sb.AppendFormat("errStatus:{0}, errIndex:{1}\t", request.SNMPErrorStatus, request.SNMPErrorIndex);

            sb.AppendFormat("OIDs: ");
            foreach (var oid in request.OIDs)
            {
                if (input)
                    sb.AppendFormat("{0}|", oid.OID);
                else
                    sb.AppendFormat("{0} = {1}: {2} ({3}) [{4}]|", oid.OID, oid.ValueType, oid.Value, oid.NumberValue, oid.HexValue);
            }

            if (request.OIDs.Count > 0)
                sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        public void Dispose()
        {
            manager.Dispose();
            manager = null;
        }
    }
}
