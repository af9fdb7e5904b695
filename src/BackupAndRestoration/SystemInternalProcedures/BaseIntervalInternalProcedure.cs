 /*
  * Runs a maintenance procedure repeatedly on a one-shot timer. Invoke takes the first delay from
  * FirstInit and arms the timer. Each firing waits until the system may continue, runs Process,
  * and records the time and the success or failure in the database. It then re-arms the timer with
  * DelayTimeForInvoke unless ContinueProcedure returns false. A single Timer is created on first
  * use and is reused through Change afterwards.
  */
 using System;
 using System.Diagnostics;
 using System.Threading;
 using BackupAndRestoration.DataLayer;
 using static BackupAndRestoration.DataLayer.DataAccessConstants;
 using BackupAndRestoration.Extensions;
 using BackupAndRestoration.Helpers;
 using BackupAndRestoration.Helpers.Logging;
 using static BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations;
 using BackupAndRestoration.Threading;
 using EPNetUtils.Core;
 using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.SystemInternalProcedures
{
    public abstract class BaseIntervalInternalProcedure
    {
        private Timer _timer;
        
        public abstract int FirstInit();

        public abstract void Process(object state);

        public abstract MaintenanceEnumerations.SystemInternalProcedures InternalProceduresType { get; }

        public abstract double DelayTimeForInvoke { get; }

        /// <summary>
        /// Checked after every run; returning false leaves the timer unarmed, which ends the cycle.
        /// </summary>
        public virtual bool ContinueProcedure { get { return true; } }

        public void Invoke()
        {
            int delay = FirstInit();
            SetTimerNextInvoke(delay);
        }

        private void BaseProcess(object state)
        {
            // Starts as Failed, so any run that does not complete Process is recorded as a
            // failure.
            MaintenanceEnumerations.SystemInternalProcedureStatus procedureState = MaintenanceEnumerations.SystemInternalProcedureStatus.Failed;
            SystemState.WaitContinuationSystem();
            try
            {
                Logger.Instance.WriteLog(GetType(), LogLevel.INFO, "{0} is called", InternalProceduresType);
                Process(state);
                procedureState = MaintenanceEnumerations.SystemInternalProcedureStatus.Success;
            }
            catch (Exception ex)
            {
                procedureState = MaintenanceEnumerations.SystemInternalProcedureStatus.Failed;
                Logger.Instance.WriteLog(GetType(), LogLevel.ERROR, "Error occurred in {0} process, Exception: {1}", InternalProceduresType, ex.ToString());
            }
            finally
            {
                // Storing the status has its own try block, so a database failure cannot stop the
                // next run from being scheduled.
                try
                {
                    UpdateSystemInternalProcedures(DateTime.Now, procedureState);
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(GetType(), LogLevel.ERROR, "Failed to store the status of {0}, Exception: {1}", InternalProceduresType, ex.ToString());
                }
                if (ContinueProcedure)
                    SetTimerNextInvoke(DelayTimeForInvoke);
            }
        }

        protected void UpdateSystemInternalProcedures(DateTime dt, MaintenanceEnumerations.SystemInternalProcedureStatus status)
        {
            using (var db = new BackupRestoreDataAccess())
            {
                db.Connection.Execute(DataAccessConstants.SQLCommands.UpdateSystemInternalProcedures, EpochConverter.ConvertDateTimeToLong(dt), (int)status, (int)InternalProceduresType);
            }
        }
        protected void SetTimerNextInvoke(double dueTime)
        {
            Logger.Instance.WriteLog(GetType(), LogLevel.INFO, "{0} is init to run in next {1}", InternalProceduresType, dueTime.GetReadableTimeFromMS());
            
            // The period is Timeout.Infinite, so the timer fires once per arming, and the next run
            // is scheduled only after the current one ends.
            if (_timer == null)
                _timer = new Timer(BaseProcess, null, (long)dueTime, Timeout.Infinite);
            else
                _timer.Change((long)dueTime, Timeout.Infinite);
        }

        /// <summary>
        /// Reading either StopDiagnostics property stops the stopwatch, so call RestartDiagnostics
        /// before timing the next span.
        /// </summary>
        protected string StopDiagnosticsGetReadableTime { get { return StopDiagnosticsGetMS.GetReadableTimeFromMS(); } }
        protected void RestartDiagnostics() { sw.Restart(); }
        protected double StopDiagnosticsGetMS { get { sw.Stop(); return sw.Elapsed.TotalMilliseconds; } }
        private Stopwatch sw = new Stopwatch();
    }
}
