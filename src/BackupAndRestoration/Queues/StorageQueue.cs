/*
 * Process-wide first-in, first-out queue of parsed backup entities waiting to be stored. Instance
 * builds it once with double-checked locking, and each enqueue and each successful dequeue logs
 * the entity at debug level.
 */
using System;
using System.Collections.Concurrent;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Helpers.Logging;

namespace BackupAndRestoration.Queues
{
    using BackupAndRestoration.Interfaces;

    public sealed class StorageQueue : IQueue<BackupEntity>
    {
        private static volatile StorageQueue _self;
        private static object _sync = new object();

        private ConcurrentQueue<BackupEntity> storageQueue = new ConcurrentQueue<BackupEntity>();

        private StorageQueue()
        {
        }

        /// <summary>
        /// item must not be null, because its ToString runs for the log before it is queued.
        /// </summary>
        public void Enqueue(BackupEntity item)
        {
            Logger.Instance.DebugFormat(
                    typeof(StorageQueue), 
                    String.Format("Enqueue backup record in StorageQueue - entity:{0}",item.ToString()));

            storageQueue.Enqueue(item);
        }

        /// <summary>
        /// Nothing is logged when the queue is empty; result is then null.
        /// </summary>
        public bool TryDequeue(out BackupEntity result)
        {
            bool success = storageQueue.TryDequeue(out result);
            if (success)
            {
                Logger.Instance.DebugFormat(
                        typeof(StorageQueue),
                        String.Format("Dequeue backup record in StorageQueue - entity:{0}", result.ToString()));
            }

            return success;            
        }

        public bool IsEmpty
        {
            get { return storageQueue.IsEmpty; }
        }

        /// <summary>
        /// Count is a snapshot and may already differ by the time it is used.
        /// </summary>
        public int Count
        {
            get { return storageQueue.Count; }
        }
        
        public static StorageQueue Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new StorageQueue();
                        }
                    }
                }
                return _self;
            }
        }
    }
}
