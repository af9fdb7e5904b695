/*
 * Process-wide single access point to the remediation service proxy. The first use of Instance
 * reads the service's install directory from the registry, lets assemblies be resolved from it and
 * starts the proxy. If the directory is missing or startup throws, the connector stays
 * uninitialized and RemediateFile returns -1. Callers register one callback per incident id, and
 * RemediateFile routes results through this class, which forwards each to the callback registered
 * for its incident id.
 */
using System;
using System.Collections.Concurrent;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Helpers.Logging;
using EPNetUtils.Helper;

namespace BackupAndRestoration.Proxy
{
    using EPNetUtils.Core;
    using LogLevel = EPNetUtils.Core.LogLevel;

    using RemediationProxyLib;

    using RemediationServiceContractLib;

    public class RemediationConnector
    {
        private static object _sync = new object();

        private static Type _source = typeof(RemediationConnector);

        private static volatile RemediationConnector _self;

        private RemediationProxy _proxy;

        private bool _isInit;

        /// <summary>
        /// Incident id to callback, compared case-insensitively, with at most one callback per id.
        /// </summary>
        private ConcurrentDictionary<string, RemediationCallback> _callbacksTrack = new ConcurrentDictionary<string, RemediationCallback>(StringComparer.OrdinalIgnoreCase);

        private RemediationConnector()
        {
            try
            {
                // An empty or missing value skips startup and leaves IsInit false.
                string path = RegistriesHelper.ReadSoftwareRegistryKeyValue(@"WeldeVel\Endpoint Security\Remediation", "InstallDir");
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                // Added before Start so assemblies in the install directory can be loaded when
                // Start uses the proxy.
                AssemblyResolverHelper.AddDirectory(path + "\\");

                Start();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.WriteLog(GetType(), LogLevel.ERROR, "RemediationConnector initialization is failed, Error {0}", ex.ToString());
                _isInit = false;
                return;
            }
        }

        public static RemediationConnector Instance
        {
            get
            {
                // Double-checked locking: the volatile field lets later reads skip the lock, and
                // the second check stops two threads from both constructing.
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new RemediationConnector();
                        }
                    }
                }

                return _self;
            }
        }

        
        public void Start()
        {
            RemediationProxy.Initialize(ClientIdentifier.BackupAndRestoration);
            _proxy = new RemediationProxy();
            _isInit = true;
        }

        public void Stop()
        {
            // _proxy stays set after Stop, so IsInit turns false only through _isInit.
            if (IsInit)
            {
                RemediationProxy.Deinitialize();
                _isInit = false;
            }
        }

        public bool IsInit
        {
            get
            {
                return _isInit && _proxy != null;
            }
        }

        public bool RegisterCallback(string incidentId, RemediationCallback callback)
        {
            // TryAdd returns false and keeps the existing callback when the incident id is already
            // registered.
            return _callbacksTrack.TryAdd(incidentId, callback);                                    
        }

        public bool UnRegisterCallback(string incidentId)
        {
            RemediationCallback c;
            return _callbacksTrack.TryRemove(incidentId, out c);
        }

        public long RemediateFile(string path, string incidentId, RemediationType type)
        {
            if (!IsInit)
                return -1;

            long requestId;
            // Only incidents with a registered callback get results routed back; others are sent
            // with no callback.
            if (_callbacksTrack.ContainsKey(incidentId))
            {
                requestId = _proxy.RemediateFile(path, type, incidentId, true, RemediationCallback);
            }
            else
            {
                requestId = _proxy.RemediateFile(path, type, incidentId, true, null);
            }            

            return requestId;
        }

        public void RemediationCallback(RequestInfo requestInfo)
        {
            // Results without an incident id, or for an incident that has since unregistered, are
            // dropped.
            if (requestInfo == null || string.IsNullOrEmpty(requestInfo.IncidentId))
            {
                return;
            }

            RemediationCallback cb;
            if (_callbacksTrack.TryGetValue(requestInfo.IncidentId, out cb) && cb != null)
            {
                cb(requestInfo);
            }            
        }
    }
}
