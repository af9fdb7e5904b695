/*
 * Batches queued items instead of handling them one by one. Each time the subclass's signal fires,
 * the routine only checks the queue's size and calls Flush once it reaches MaxSize, leaving all
 * dequeuing to Flush. Flush is also subscribed to the system-wide flush event, so it can run
 * whatever the size. Process is empty because the inherited per-item loop is replaced here.
 */
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Threading;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.Listeners
{
    /// <summary>
    /// dequeue items after initial key and flush db
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseBufferQueueListener<T> : BaseQueueListener<T>
    {
        public BaseBufferQueueListener(int bufferSize)
        {
            MaxSize = bufferSize;
            // Ties Flush to the system flush event from construction onward.
            SystemState.FlushSystemEvent += Flush;
        }

        public virtual int MaxSize { get; protected set; }

        public override void QueueListenerRoutine()
        {
            SystemState.WaitContinuationSystem();

            while (WaitOne)
            {
                try
                {
                    SignalEvents.CountActiveThreads.Increment(1);

                    int count = Queue.Count;
                    // Example: with MaxSize 100, a signal that arrives at 99 queued items does
                    // nothing; those items wait for a later signal or for the system flush event.
                    if (count >= MaxSize)
                    {
                        Logger.Instance.WriteLog(GetType(), LogLevel.INFO, "BaseBufferQueueListener call to Flush, queue count = [{0}], max size = [{1}]", count, MaxSize);
                        Flush();
                    }
                }
                finally
                {
                    SignalEvents.CountActiveThreads.Signal();
                    SystemState.WaitContinuationSystem();
                }
            }
        }

        /// <summary>
        /// When buffer is full, this method would be triggered from within the parent class
        /// </summary>
        public abstract void Flush();

        public override void Process(T t)
        {
        }
    }
}
