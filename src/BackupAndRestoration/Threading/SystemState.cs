/*
 * Holds the global stopped and flushing state, announcing flushes and stops to subscribers through
 * static events and letting worker threads block on the matching manual-reset events. Stop first
 * runs a full Flush, then raises StopSystemEvent, then marks the system stopped and closes the
 * continuation event; Continue reopens it. The system starts marked stopped, so
 * WaitContinuationSystem blocks until Continue is first called.
 */
using BackupAndRestoration.Helpers.Logging;
using System;

namespace BackupAndRestoration.Threading
{
    public static class SystemState
    {
        #region Private Members
        static volatile bool _isStopCalled = true;
        static volatile bool _isFlushCalled = false;
        #endregion

        public delegate void FlushDelegate();
        public static event FlushDelegate FlushSystemEvent;

        public delegate void StopSystemDelegate();
        public static event StopSystemDelegate StopSystemEvent;

        #region Public methods
        public static void Stop()
        {
            // Flush subscribers run while the system is still marked running, before any stop
            // subscriber is told to stop.
            Flush();

            try
            {
                if (StopSystemEvent != null)
                {
                    StopSystemEvent();//call all subscribers to actively stop
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat(typeof(SystemState), "SystemState Stop failed: {0}", ex.ToString());
            }
            finally
            {
                // The finally block marks the system stopped even when a subscriber throws; an
                // exception from one subscriber ends the multicast call, so later subscribers are
                // skipped.
                Logger.Instance.WriteLog(typeof(SystemState), EPNetUtils.Core.LogLevel.Verbose, "SystemState Stop is called");
                _isStopCalled = true;
                SignalEvents.SignalContinuation.Reset();
            }
        }

        public static void Continue()
        {
            Logger.Instance.WriteLog(typeof(SystemState), EPNetUtils.Core.LogLevel.Verbose, "SystemState Continue is called");

            _isStopCalled = false;
            SignalEvents.SignalContinuation.Set();
        }

        public static void Flush()
        {

            Logger.Instance.WriteLog(typeof(SystemState), EPNetUtils.Core.LogLevel.Verbose, "SystemState Flush is called");
            // The event is reset before the flag is raised, so any thread that sees the flag true
            // blocks on a closed event until the finally block sets it.
            SignalEvents.SignalSystemFlush.Reset();
            _isFlushCalled = true;
            try
            {
                if (FlushSystemEvent != null)
                {
                    FlushSystemEvent();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(typeof(SystemState), EPNetUtils.Core.LogLevel.Error, "SystemState Flush failed: {0}", ex.ToString());
            }
            finally
            {
                // The flag is cleared and the event set even if a subscriber throws, so waiters
                // are released after a failed flush as well.
                _isFlushCalled = false;
                SignalEvents.SignalSystemFlush.Set();
                Logger.Instance.WriteLog(typeof(SystemState), EPNetUtils.Core.LogLevel.Verbose, "SystemState Flush is finish");
            }
        }


        public static void WaitContinuationSystem()
        {
            // When the system is running the call returns without waiting; after Stop it blocks
            // until Continue sets the event.
            if (_isStopCalled)
            {
                SignalEvents.SignalContinuation.WaitOne();
            }
        }

        public static void WaitFlushSystem()
        {
            // Returns at once when no flush is in progress; otherwise it waits for the finally
            // block of Flush to set the event.
            if (_isFlushCalled)
            {
                SignalEvents.SignalSystemFlush.WaitOne();
            }
        }

        #endregion
    }
}
