/*
 * Holds maintenance task providers in one process-wide first-in, first-out queue. Instance creates
 * the queue lazily with double-checked locking, and the wrapped ConcurrentQueue lets several
 * threads enqueue and dequeue without further locking. IsEmpty and Count are only snapshots that
 * other threads may change at once.
 */
using System.Collections.Concurrent;

namespace BackupAndRestoration.Queues
{
    using BackupAndRestoration.Interfaces;

    class MaintenanceTasksQueue : IQueue<IMaintenanceTasksProvider>
    {
        private static volatile MaintenanceTasksQueue _self;
        private static object _sync = new object();

        private ConcurrentQueue<IMaintenanceTasksProvider> requestsQueue = new ConcurrentQueue<IMaintenanceTasksProvider>();

        private MaintenanceTasksQueue()
        {

        }

        public void Enqueue(IMaintenanceTasksProvider item)
        {
            requestsQueue.Enqueue(item);
        }

        /// <summary>
        /// Returns false, with result set to null, when the queue is empty.
        /// </summary>
        public bool TryDequeue(out IMaintenanceTasksProvider result)
        {
            return requestsQueue.TryDequeue(out result);
        }

        public bool IsEmpty
        {
            get { return requestsQueue.IsEmpty; }
        }

        public int Count
        {
            get { return requestsQueue.Count; }
        }

        public static MaintenanceTasksQueue Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new MaintenanceTasksQueue();
                        }
                    }
                }
                return _self;
            }
        }
    }
}
