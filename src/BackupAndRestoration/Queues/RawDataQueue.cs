/*
 * Process-wide first-in, first-out queue of raw record strings, shared by the threads that add and
 * take them. Instance builds it once with double-checked locking, and each enqueue and each
 * successful dequeue is written to the debug log.
 */
using System;
using System.Collections.Concurrent;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Helpers.Logging;

namespace BackupAndRestoration.Queues
{
    using BackupAndRestoration.Interfaces;

    public sealed class RawDataQueue : IQueue<string>
    {
        private static volatile RawDataQueue _self;
        private static object _sync = new object();

        private ConcurrentQueue<string> rawDataQueue = new ConcurrentQueue<string>();

        private RawDataQueue()
        {
        }

        /// <summary>
        /// item must not be null, because its ToString runs for the log before it is queued.
        /// </summary>
        public void Enqueue(string item)
        {
            Logger.Instance.DebugFormat(
                    typeof(RawDataQueue), 
                    String.Format("Enqueue backup record in RawDataQueue - entity:[{0}]", item.ToString()));
            
            rawDataQueue.Enqueue(item);
        }

        /// <summary>
        /// Nothing is logged when the queue is empty; result is then null.
        /// </summary>
        public bool TryDequeue(out string result)
        {
            bool success = rawDataQueue.TryDequeue(out result);
            if (success)
            {
                Logger.Instance.DebugFormat(
                        typeof(RawDataQueue),
                        String.Format("Dequeue backup record in RawDataQueue - entity:[{0}]", result.ToString()));
            }

            return success;            
        }

        public bool IsEmpty
        {
            get { return rawDataQueue.IsEmpty; }
        }

        /// <summary>
        /// Count is a snapshot and may already differ by the time it is used.
        /// </summary>
        public int Count
        {
            get { return rawDataQueue.Count; }
        }

        public static RawDataQueue Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new RawDataQueue();
                        }
                    }
                }
                return _self;
            }
        }
    }
}
