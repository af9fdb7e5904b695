/*
 * Drains the maintenance task queue on the base listener loop, waking on the maintenance tasks
 * signal and calling ProcessRequest on each task in turn on the listener thread.
 */
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Queues;
using BackupAndRestoration.Threading;

namespace BackupAndRestoration.Listeners
{
    /// <summary>
    /// This listener will call for maintenance tasks queue
    /// </summary>
    public class MaintenanceTasksQueueListener : BaseQueueListener<IMaintenanceTasksProvider>
    {
        public MaintenanceTasksQueueListener()
        {
        }

        public override bool WaitOne
        {
            get { return SignalEvents.SignalMaintenanceTasksQueue.WaitOne(); }
        }

        public override IQueue<IMaintenanceTasksProvider> Queue
        {
            get { return MaintenanceTasksQueue.Instance; }
        }

        public override void Process(IMaintenanceTasksProvider _requestProvider)
        {
            // Null entries are skipped; an exception thrown by ProcessRequest is caught and logged
            // by the base loop.
            if (_requestProvider == null)
                return;

            _requestProvider.ProcessRequest();
        }

        public override void Dispose()
        {
        }
    }
}
