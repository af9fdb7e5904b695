/*
 * Turns asynchronous remediation requests into one blocking call for a single incident id.
 * RemediateFiles sends each path through the shared RemediationConnector and records which request
 * id belongs to which path. RemediationCallback, invoked through the connector, stores each final
 * result under its path and sets an auto-reset event once all requests are sent and every mapped
 * request has a result. A lock orders mapping against callbacks, and results that arrive before
 * their request id is mapped are parked and replayed. Dispose unregisters from the connector and
 * releases the event and maps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Proxy;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.Providers
{
    using RemediationProxyLib;

    using RemediationServiceContractLib;

    public class RemediateSyncProvider : IDisposable
    {
        /// <summary>
        /// Final result per file path, compared case-insensitively; its count against _infoMapper
        /// decides when the wait ends.
        /// </summary>
        private ConcurrentDictionary<string, RequestInfo> _info = new ConcurrentDictionary<string, RequestInfo>(StringComparer.OrdinalIgnoreCase);

        private EventWaitHandle _signalRemediateFiles = new AutoResetEvent(false);

        /// <summary>
        /// Request id to path for each request sent; filled only when callbacks are registered.
        /// </summary>
        private ConcurrentDictionary<long, string> _infoMapper = new ConcurrentDictionary<long, string>();

        /// <summary>
        /// Results whose request id was not mapped yet, held until RemediateFiles maps that id.
        /// </summary>
        private ConcurrentDictionary<long, RequestInfo> _earlyInfo = new ConcurrentDictionary<long, RequestInfo>();

        /// <summary>
        /// Set once all requests are sent, so a callback cannot end the wait while requests are
        /// still being added.
        /// </summary>
        private bool _finishCallRemediate = false;

        private bool disposed = false;

        private string _incidentId;

        private bool _registerCallBack;

        private object _lockCallBack = new object();

        public RemediateSyncProvider(string incidentId) : this(incidentId, true)
        {            
        }

        /// <summary>
        /// With registerCallBack false nothing is registered with the connector and no request ids
        /// are mapped; when true, the connector keeps an already registered callback for the same
        /// incident id rather than replacing it.
        /// </summary>
        public RemediateSyncProvider(string incidentId, bool registerCallBack)
        {
            _incidentId = incidentId;
            _registerCallBack = registerCallBack;

            if (_registerCallBack)
            {
                RemediationConnector.Instance.RegisterCallback(_incidentId, RemediationCallback);
            }
        }

        public bool RemediateFiles(IEnumerable<string> paths, RemediationType type, int msTimeout)
        {
            if (!RemediationConnector.Instance.IsInit)
                return false;

            foreach (var path in paths)
            {
                // The request id is known only after the call returns, while its callback may
                // already have fired, which is why the mapping and the parked-result check happen
                // together under the lock.
                long requestId = RemediationConnector.Instance.RemediateFile(path, _incidentId, type);
                lock (_lockCallBack)
                {
                    RequestInfo earlyInfo;
                    // A request id that is already mapped is not mapped again.
                    if (_registerCallBack && !_infoMapper.ContainsKey(requestId))
                    {
                        _infoMapper.TryAdd(requestId, path);
                        // the callback came before the request was mapped
                        if (_earlyInfo.TryRemove(requestId, out earlyInfo))
                        {
                            // The lock is reentrant, so replaying the parked result here re-enters
                            // it on the same thread and now finds the mapping.
                            RemediationCallback(earlyInfo);
                        }
                    }
                }
            }

            // This check covers results that all arrived before the flag was set; e.g. with two
            // paths whose callbacks both came during the loop, neither callback could signal, so
            // the event is set here.
            _finishCallRemediate = true;
            if (_registerCallBack && _info.Count == _infoMapper.Count)
            {
                _signalRemediateFiles.Set();
            }
            // Returns false when the event is set within msTimeout and true when the wait times
            // out; the auto-reset event clears itself when this wait consumes it.
            return !_signalRemediateFiles.WaitOne(msTimeout);
        }

        public void RemediationCallback(RequestInfo requestInfo)
        {
            // Results that arrive after Dispose are dropped.
            if (disposed)
            {
                return;
            }

            if (requestInfo == null)
            {
                return;
            }

            
            try
            {
                string path;
                lock (_lockCallBack)
                {
                    // An unknown request id is parked for replay; a mapped one counts only with a
                    // final status, so Pending and NotFound results are ignored.
                    if (!_infoMapper.TryGetValue(requestInfo.RequestId, out path))
                    {
                        _earlyInfo[requestInfo.RequestId] = requestInfo;
                    }
                    else if (requestInfo.Status != RequestStatus.NotFound && requestInfo.Status != RequestStatus.Pending)
                    {
                        // TryAdd keeps the first final result stored for a path.
                        _info.TryAdd(path, requestInfo);
                    }
                }

                // This check runs outside the lock, so more than one callback may set the event;
                // setting an already signaled event has no further effect.
                if (_finishCallRemediate && _info.Count == _infoMapper.Count)
                {
                    _signalRemediateFiles.Set();
                }
            }
            catch(Exception ex)
            {                
                Logger.Instance.WriteLog(GetType(), LogLevel.DO_ERROR, "RemediationCallback is failed, Error {0}", ex.ToString());
            }
        }

        public ConcurrentDictionary<string, RequestInfo> RemediationInfo 
        { 
            get
            {
                // After Dispose the field is null, and the getter then returns a new empty
                // dictionary that uses the default case-sensitive comparer.
                if (_info == null)
                {
                    _info = new ConcurrentDictionary<string, RequestInfo>();
                }

                return _info;
            }
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method 
        // does not get called.
        ~RemediateSyncProvider()
        {
            // Dispose(false) does nothing, since the cleanup runs only when disposing is true.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed && disposing)
            {
                // Marked before anything is released, so callbacks arriving from here on return
                // early.
                this.disposed = true;

                if (_registerCallBack)
                {
                    RemediationConnector.Instance.UnRegisterCallback(_incidentId);                    
                }

                if (_signalRemediateFiles != null)
                {
                    _signalRemediateFiles.Dispose();
                }

                if (_info != null)
                {
                    _info.Clear();
                    _info = null;
                }

                if (_infoMapper != null)
                {
                    _infoMapper.Clear();
                    _infoMapper = null;
                }
            }
        }
    }
}
