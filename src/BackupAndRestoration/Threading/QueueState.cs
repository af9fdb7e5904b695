/*
 * Tracks whether a storage-queue flush is in progress, pairing a volatile flag with a manual-reset
 * event so other threads can block until FlushStorageQueueEnd is called.
 */
using BackupAndRestoration.Helpers.Logging;
using System.Collections.Generic;

namespace BackupAndRestoration.Threading
{
    public static class QueueState
    {

        #region Private Members
        static volatile bool _isStorageQueueFlushCalled;
        #endregion

        static QueueState()
        {
        }

        #region Public methods
        /// <summary>
        /// Storage Queue Flush methods
        /// </summary>
        public static void FlushStorageQueueStart()
        {
            // The event is reset before the flag is raised, so a thread that sees the flag true
            // finds the event closed and blocks.
            SignalEvents.SignalStorageQueueFlush.Reset();
            _isStorageQueueFlushCalled = true;
        }

        public static void FlushStorageQueueEnd()
        {
            _isStorageQueueFlushCalled = false;
            SignalEvents.SignalStorageQueueFlush.Set();
        }

        public static void WaitFlushStorageQueue()
        {
            // When no flush is marked, the call returns without touching the event.
            if (_isStorageQueueFlushCalled)
            {
                SignalEvents.SignalStorageQueueFlush.WaitOne();
            }
        }
        #endregion
    }
}
