/*
 * Holds restore providers in one process-wide first-in, first-out queue. Instance creates it
 * lazily with double-checked locking, and the ConcurrentQueue inside lets producers and consumers
 * on different threads use it without further locking.
 */
using System.Collections.Concurrent;

namespace BackupAndRestoration.Queues
{
    using BackupAndRestoration.Interfaces;

    public sealed class RestoreRequestsQueue : IQueue<IRestoreProvider>
    {
        private static volatile RestoreRequestsQueue _self;
        private static object _sync = new object();

        private ConcurrentQueue<IRestoreProvider> requestsQueue = new ConcurrentQueue<IRestoreProvider>();

        private RestoreRequestsQueue()
        {

        }

        public void Enqueue(IRestoreProvider item)
        {
            requestsQueue.Enqueue(item);
        }

        /// <summary>
        /// Returns false, with result set to null, when no request is waiting.
        /// </summary>
        public bool TryDequeue(out IRestoreProvider result)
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

        public static RestoreRequestsQueue Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new RestoreRequestsQueue();
                        }
                    }
                }
                return _self;
            }
        }

    }
}
