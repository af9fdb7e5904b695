/*
 * Runs the consumer loop shared by the queue listeners. A thread blocks on the subclass's WaitOne
 * signal, then drains the subclass's queue, passing each item through ProcessStart, Process and
 * ProcessEnd. While it works it counts itself in SignalEvents.CountActiveThreads. It pauses at
 * SystemState's continuation gate between rounds and at the flush gate before each item. An
 * exception from one item is logged, and the loop moves on to the next item.
 */
using System;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Threading;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.Listeners
{
    /// <summary>
    /// Base generic queue provider to inherit.
    /// all queue listeners must inherits from BaseQueueListener< T >
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseQueueListener<T> : IDisposable
    {
        /// <summary>
        /// Optional hooks raised on the listener thread before and after Process for every dequeued
        /// item.
        /// </summary>
        public EventHandler<T> ProcessStart;
        public EventHandler<T> ProcessEnd;

        public abstract bool WaitOne { get; }

        public abstract IQueue<T> Queue { get; }

        public abstract void Process(T t);

        public abstract void Dispose();

        public virtual void QueueListenerRoutine()
        {
            SystemState.WaitContinuationSystem();

            while (WaitOne)
            {
                try
                {
                    SignalEvents.CountActiveThreads.Increment(1);

                    // A failed TryDequeue only re-checks IsEmpty, so the inner loop ends only when
                    // the queue is seen empty.
                    while (!Queue.IsEmpty)
                    {
                        T t;
                        if (Queue.TryDequeue(out t))
                        {
                            try
                            {
                                var processStart = ProcessStart;
                                if (processStart != null)
                                    processStart(this, t);

                                // Blocks here while a flush is under way, after ProcessStart has
                                // already fired for this item.
                                SystemState.WaitFlushSystem();

                                Process(t);

                                var processEnd = ProcessEnd;
                                if (processEnd != null)
                                    processEnd(this, t);
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.WriteLog(GetType(), LogLevel.ERROR, "Error occurred in BaseQueueListener method, Exception: {0}", ex.ToString());
                            }
                        }
                    }
                }
                finally
                {
                    SignalEvents.CountActiveThreads.Signal();
                    SystemState.WaitContinuationSystem();
                }
            }
        }
    }
}
