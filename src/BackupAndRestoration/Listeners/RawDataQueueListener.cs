/*
 * Turns raw string buffers from the raw data queue into backup entities and passes them on to the
 * storage queue, waking the storage listener after each entity. It runs on the base listener loop
 * and is woken by the raw data signal.
 */
using BackupAndRestoration.Converters;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Queues;
using BackupAndRestoration.Threading;

namespace BackupAndRestoration.Listeners
{
    public class RawDataQueueListener : BaseQueueListener<string>
    {
        public RawDataQueueListener()
        {
        }

        public override bool WaitOne
        {
            get { return SignalEvents.SignalRawDataQueue.WaitOne(); }
        }

        /// <summary>
        /// Storage events from the Kernel
        /// </summary>
        public override IQueue<string> Queue
        {
            get { return RawDataQueue.Instance; }
        }

        public override void Process(string buffer)
        {
            using (var converter = new BufferConverter())
            {
                foreach (var item in converter.Convert(buffer))
                {
                    if (item == null)
                        continue;

                    // Waits while the storage queue is being flushed, so new entities are not
                    // added in the middle of a storage flush.
                    QueueState.WaitFlushStorageQueue();
                    StorageQueue.Instance.Enqueue(item);
                    SignalEvents.SignalStorageQueue.Set();
                }
            }
        }

        public override void Dispose()
        {
        }
    }
}
