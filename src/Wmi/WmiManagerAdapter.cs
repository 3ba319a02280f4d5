/*
 * A lazily created, process-wide singleton that holds one WmiManager and forwards OpenConnection
 * and both Query overloads to it unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using ValteMex.Net.WMI;
using ValteMex.Logging;

namespace ValteMex.Orion.Pollers.Framework.WMI
{
    public class WmiManagerAdapter : IWmiManager
    {
        static private readonly Log log = new Log();

        private IWmiManager manager;

        private static IWmiManager adapterInstance;
        private static object _sync = new Object();

        private WmiManagerAdapter()
        {
            this.manager = new WmiManager();
        }
        /// <summary>
        /// Double-checked locking: once the adapter exists, readers skip the lock, and the inner
        /// test stops two racing threads from each creating a WmiManager.
        /// </summary>
        public static IWmiManager Instance
        {
            get
            {
                if (adapterInstance == null)
                {
                    lock (_sync)
                    {
                        if (adapterInstance == null)
                        {
                            adapterInstance = new WmiManagerAdapter();                            
                        }
                    }
                }

                return adapterInstance;
            }
        }

        public WmiConnection OpenConnection(WmiRequest request)
        {
            return manager.OpenConnection(request);
        }
        
        public IDataReader Query(WmiRequest request)
        {
            return manager.Query(request);
        }

        /// <summary>
        /// This overload takes a WmiConnection, such as one from OpenConnection, and hands it to
        /// the wrapped manager with the request.
        /// </summary>
        public IDataReader Query(WmiRequest request, WmiConnection connection)
        {
            return manager.Query(request, connection);
        }
    }
}
