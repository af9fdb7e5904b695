/*
 * Drains the restore requests queue on the base listener loop, waking on the requests signal and
 * running each restore provider's ProcessRequest synchronously, one request at a time.
 */
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Queues;
using BackupAndRestoration.Threading;

namespace BackupAndRestoration.Listeners
{
    public class RestoreRequestsQueueListener : BaseQueueListener<IRestoreProvider>
    {
        public RestoreRequestsQueueListener()
        {
        }

        public override bool WaitOne
        {
            get { return SignalEvents.SignalRequestsQueue.WaitOne(); }
        }

        public override IQueue<IRestoreProvider> Queue
        {
            get { return RestoreRequestsQueue.Instance; }
        }

        public override void Process(IRestoreProvider _requestProvider)
        {
            // Null providers are skipped here, though the base loop's start and end hooks still
            // fire for them.
            if (_requestProvider == null)
                return;

            _requestProvider.ProcessRequest();
        }

        public override void Dispose()
        {
        }
    }
}
