/*
 * Turns restore requests, by incident id or by apid, into request entities wrapped in restore
 * providers. Each provider goes onto the shared RestoreRequestsQueue, and SignalRequestsQueue is
 * then set so that the queue's consumer wakes up. When a provider raises FinishProcessEvent, the
 * broker logs the outcome and passes it on through the callback that SetCallback stored, with any
 * result data serialized to JSON. The broker is a process-wide singleton, so one callback serves
 * every request. It must be set before a request finishes; otherwise the call in the handler
 * throws, and only that error is logged.
 */
using System;
using BackupAndRestoration.Entities.RestorationRequests;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Providers;
using BackupAndRestoration.Queues;
using BackupAndRestoration.Threading;
using Newtonsoft.Json;

namespace BackupAndRestoration.Brokers.Restore
{
    /// <summary>
    /// Broker for restore requests (backup manager layer)
    /// Builds the request and its provider, queues it, and reports the result into mgmt layer (invokeCallback)
    /// </summary>
    internal class RestorationBroker
    {
        /// <summary>
        /// Volatile so that the unlocked read in Instance sees a fully built broker once another
        /// thread has published it.
        /// </summary>
        private static volatile RestorationBroker _self;
        private static object _sync = new object();
        #region Ctor
        private RestorationBroker()
        {
        }

        public static RestorationBroker Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        // The second check inside the lock stops two threads that both passed the
                        // first check from each creating a broker.
                        if (_self == null)
                        {
                            _self = new RestorationBroker();
                        }
                    }
                }
                return _self;
            }
        }
        #endregion

        public IInvokeBackupAndRestorationManager InvokeCallback { get; set; }

        public void SetCallback(IInvokeBackupAndRestorationManager invokeCallback)
        {
            InvokeCallback = invokeCallback;
        }

        public void RestoreByIncidentId(string incidentId, bool isOrigLocation, string restorationPath, bool isAllVersions, string requestSource)
        {
            var request = new RestoreRequestEntity(incidentId);
            // With the original location, restorationPath is ignored; otherwise the path becomes
            // the custom location and RestoreLocation keeps the entity's default.
            if (isOrigLocation)
            {
                request.RestoreLocation = RestoreEnumerations.RestoreLocation.Original;
            }
            else
            {
                request.CustomRestoreLocation = restorationPath;
            }
            request.RestoreAllVersions = isAllVersions;

            RestoreEnumerations.RestoreRequestSource source;
            // Parsing ignores case and also accepts a numeric string; a null, empty or
            // unrecognised source leaves the entity's default RequestSource.
            if (!string.IsNullOrEmpty(requestSource) && Enum.TryParse(requestSource, true, out source))
            {
                request.RequestSource = source;
            }

            EnqueueProvider(new RestoreByIncidentProvider(request));
        }

        /// <summary>
        /// Only the custom location is set here, so the location kind, version and source settings
        /// keep the entity's defaults.
        /// </summary>
        public void RestoreByPID(string apid, string restorationPath)
        {
            var request = new RestoreByAPIDRequestEntity(apid);
            request.CustomRestoreLocation = restorationPath;

            EnqueueProvider(new RestoreByAPIDProvider(request));
        }

        /// <summary>
        /// The handler is attached before enqueueing so a consumer cannot finish the provider
        /// unobserved, and the signal comes last so a woken consumer finds the item already queued.
        /// </summary>
        private void EnqueueProvider(IRestoreProvider provider)
        {
            //Subscribe for FinishProcessEvent
            provider.FinishProcessEvent += new FinishProcessDelegate(_provider_FinishProcessEvent);
            //Enqueue
            RestoreRequestsQueue.Instance.Enqueue(provider);
            //then Signal
            SignalEvents.SignalRequestsQueue.Set();
        }

        /// <summary>
        /// Any exception from logging, serializing or the callback is caught and logged, so it
        /// never reaches the provider that raised the event.
        /// </summary>
        private void _provider_FinishProcessEvent(IRestoreProvider sender, FinishEventArgs args)
        {
            try
            {
                string correlationId = sender.Request.CorrelationId;
                Logger.Instance.WriteLog(GetType(), EPNetUtils.Core.LogLevel.Verbose, "Notify restore {0} completed, success={1}, items processed={2} of {3}",
                    correlationId, args.IsSuccess, args.ItemsProcessed, args.ItemsToProcess);

                // Null data is sent as an empty string rather than the JSON text "null".
                string restoredItems = args.Data == null ? string.Empty : JsonConvert.SerializeObject(args.Data);
                InvokeCallback.OnRestoreCompleted(correlationId, args.IsSuccess, args.FailedMessage, restoredItems);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(GetType(), EPNetUtils.Core.LogLevel.Error,
                    "Call to OnRestoreCompleted in EFRService is failed, Exception = {0}", ex.ToString());
            }
        }
    }
}
