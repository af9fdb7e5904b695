// Stands in for the agent's remediation service client (RemediationProxyLib, RemediationServiceContractLib).
// RemediateFile quarantines by moving the file to Quarantine/<incident id>/<request id>_<name> under the
// working folder; a given callback gets the status (Finished, NotFound, Failed) on a thread-pool thread.
using System;
using System.IO;
using System.Threading;
using RemediationServiceContractLib;

namespace RemediationServiceContractLib
{
    public enum ClientIdentifier
    {
        BackupAndRestoration
    }

    public enum RemediationType
    {
        Quarantine
    }

    public enum RequestStatus
    {
        Pending,
        InProgress,
        Finished,
        Failed,
        NotFound
    }

    public class RequestInfo
    {
        public long RequestId { get; set; }
        public string IncidentId { get; set; }
        public RequestStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }

    public delegate void RemediationCallback(RequestInfo requestInfo);
}

namespace RemediationProxyLib
{
    public class RemediationProxy
    {
        private static long lastRequestId;
        private static ClientIdentifier? initializedClient;

        public static void Initialize(ClientIdentifier client)
        {
            initializedClient = client;
        }

        public static void Deinitialize()
        {
            initializedClient = null;
        }

        public long RemediateFile(string path, RemediationType type, string incidentId, bool wait, RemediationCallback callback)
        {
            var info = new RequestInfo { RequestId = Interlocked.Increment(ref lastRequestId), IncidentId = incidentId };
            try
            {
                if (initializedClient == null)
                {
                    info.Status = RequestStatus.Failed;
                    info.ErrorMessage = "The remediation client is not initialized";
                }
                else if (!File.Exists(path))
                {
                    info.Status = RequestStatus.NotFound;
                }
                else
                {
                    string folder = Path.Combine(Environment.CurrentDirectory, "Quarantine", incidentId ?? "");
                    Directory.CreateDirectory(folder);
                    File.Move(path, Path.Combine(folder, info.RequestId + "_" + Path.GetFileName(path)));
                    info.Status = RequestStatus.Finished;
                }
            }
            catch (Exception ex)
            {
                info.Status = RequestStatus.Failed;
                info.ErrorMessage = ex.Message;
            }
            if (callback != null)
            {
                ThreadPool.QueueUserWorkItem(state => callback(info));
            }
            return info.RequestId;
        }
    }
}
