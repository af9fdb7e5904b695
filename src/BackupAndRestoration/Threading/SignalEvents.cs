/*
 * Shared wait handles and a counter through which the queue listener threads and the state classes
 * coordinate.
 */
using System.Threading;

namespace BackupAndRestoration.Threading
{
    #region SignalEvents
    public static class SignalEvents
    {
        /// <summary>
        /// Auto-reset events close again after releasing one waiter, so each Set wakes at most one
        /// thread.
        /// </summary>
        public static EventWaitHandle SignalRawDataQueue = new AutoResetEvent(false);
        public static EventWaitHandle SignalStorageQueue = new AutoResetEvent(false);
        public static EventWaitHandle SignalMaintenanceTasksQueue = new AutoResetEvent(false);
        public static EventWaitHandle SignalRequestsQueue = new AutoResetEvent(false);
        /// <summary>
        /// Starts at zero, so Wait on it returns at once until something increments it.
        /// </summary>
        public static CountdownSignal CountActiveThreads = new CountdownSignal();
        /// <summary>
        /// Manual-reset events stay open after Set and release every waiter until Reset; all of
        /// them start closed.
        /// </summary>
        public static EventWaitHandle SignalContinuation = new ManualResetEvent(false);
        public static EventWaitHandle SignalSystemFlush = new ManualResetEvent(false);
        public static EventWaitHandle SignalStorageQueueFlush = new ManualResetEvent(false);
    }
    #endregion
}
