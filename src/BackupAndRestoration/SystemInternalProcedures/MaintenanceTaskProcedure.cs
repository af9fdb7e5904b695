/*
 * Base for maintenance procedures: it decides whether and when a procedure runs and records each
 * outcome in the database. ProcessTask calls PrepareForProcess and asks the subclass whether the
 * work is needed. It then applies the action mode and, through CalculateResult, the machine's idle
 * state, before calling Process via RunProcess. Whatever result comes out, including NotRequired,
 * is stored with the current time under the subclass's InternalProceduresType.
 */
using System;
using BackupAndRestoration.DataLayer;
using static BackupAndRestoration.DataLayer.DataAccessConstants;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Policy;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.SystemInternalProcedures
{
    public abstract class MaintenanceTaskProcedure
    {
        #region ProcedureType

        public abstract bool Process(object state);
        public virtual void PrepareForProcess() { }

        public MaintenanceEnumerations.MaintenanceResult ProcessTask(MaintenanceEnumerations.ActionMode mode, MaintenanceEnumerations.IdleState state)
        {
            // Runs first so that IsProcedureNeeded and the urgency checks see fresh data;
            // ConsistencyProcedure's size checks depend on it.
            PrepareForProcess();

            MaintenanceEnumerations.MaintenanceResult result;
            if (!IsProcedureNeeded)
            {
                Logger.Instance.WriteLog(typeof(MaintenanceTaskProcedure), LogLevel.DEBUG, "Procedure not required");
                result = MaintenanceEnumerations.MaintenanceResult.NotRequired;
            }
            else if (mode == MaintenanceEnumerations.ActionMode.Off)
            {
                Logger.Instance.WriteLog(typeof(MaintenanceTaskProcedure), LogLevel.DEBUG, "Maintenance tasks manager mode is off");
                // In Off mode the procedure runs without any idle-state check, and the run's own
                // result is returned.
                result = RunProcess();
            }
            else
            {
                // Here Succeeded means the idle state permits running. In Silent mode the
                // procedure runs regardless, and the returned value stays this permission result
                // rather than the run's outcome. In any other mode it runs only when permitted.
                result = CalculateResult(state);
                if (mode == MaintenanceEnumerations.ActionMode.Silent)
                {
                    Logger.Instance.WriteLog(typeof(MaintenanceTaskProcedure), LogLevel.DEBUG, "Maintenance tasks manager mode is silent");
                    RunProcess();
                }
                else if (result == MaintenanceEnumerations.MaintenanceResult.Succeeded)
                {
                    Logger.Instance.WriteLog(typeof(MaintenanceTaskProcedure), LogLevel.DEBUG, "Run the procedure");
                    result = RunProcess();
                }
            }
            UpdateSystemInternalProcedures(DateTime.Now, result);

            return result;
        }

        /// <summary>
        /// Stores the time as an epoch value together with the result code and this procedure's
        /// type code.
        /// </summary>
        protected void UpdateSystemInternalProcedures(DateTime dt, MaintenanceEnumerations.MaintenanceResult status)
        {
            using (var sql = new BackupRestoreDataAccess())
            {
                sql.Connection.Execute(DataAccessConstants.SQLCommands.UpdateSystemInternalProcedures, EpochConverter.ConvertDateTimeToLong(dt), (int)status, (int)InternalProceduresType);
            }
        }

        /// <summary>
        /// Maps Process's boolean to Succeeded or Failed, passing null as its state.
        /// </summary>
        public MaintenanceEnumerations.MaintenanceResult RunProcess()
        {
            if (Process(null))
            {
                return MaintenanceEnumerations.MaintenanceResult.Succeeded;
            }
            return MaintenanceEnumerations.MaintenanceResult.Failed;
        }

        /// <summary>
        /// Idle, Unknown and any unlisted state allow the run. Busy allows it only when
        /// IsProcedureUrgent holds, and Critical only when IsProcedureCritical holds; otherwise
        /// NotUrgent comes back.
        /// </summary>
        public MaintenanceEnumerations.MaintenanceResult CalculateResult(MaintenanceEnumerations.IdleState state)
        {
            if (state == MaintenanceEnumerations.IdleState.Idle ||
                state == MaintenanceEnumerations.IdleState.Unknown)
            {
                return MaintenanceEnumerations.MaintenanceResult.Succeeded;
            }
            if (state == MaintenanceEnumerations.IdleState.Busy)
            {
                if (IsProcedureUrgent)
                {
                    return MaintenanceEnumerations.MaintenanceResult.Succeeded;
                }
                return MaintenanceEnumerations.MaintenanceResult.NotUrgent;
            }
            if (state == MaintenanceEnumerations.IdleState.Critical)
            {
                if (IsProcedureCritical)
                {
                    return MaintenanceEnumerations.MaintenanceResult.Succeeded;
                }
                return MaintenanceEnumerations.MaintenanceResult.NotUrgent;
            }

            return MaintenanceEnumerations.MaintenanceResult.Succeeded;
        }

        /// <summary>
        /// Returns a value indicating whether the maintenance procedure is needed or not. Recalculation of purge policy
        /// may be required at the discretion of the implementation.
        /// </summary>
        public abstract bool IsProcedureNeeded { get; }
        public abstract bool IsProcedureUrgent { get; }
        public abstract bool IsProcedureCritical { get; }
        public abstract MaintenanceEnumerations.SystemInternalProcedures InternalProceduresType { get; }
        #endregion
    }
}
