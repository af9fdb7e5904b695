/*
 * Builds a maintenance task request from raw strings. The task id is stored as given, and the
 * procedure name, idle state and action mode are each parsed into their enum. A null or unparsable
 * string leaves that property at its enum default.
 */
using BackupAndRestoration.SystemInternalProcedures;

namespace BackupAndRestoration.Entities.MaintenanceRequests
{
    using System;
    using Interfaces;

    public class BaseMaintenanceRequest: IMaintenanceTaskRequest
    {
        public BaseMaintenanceRequest(int taskId, String ActionModeStr, String ProcedureName, String IdleStateStr)
        {
            TaskId = taskId;
            MaintenanceEnumerations.MaintenanceTasks procedure;
            // Enum.TryParse without the ignoreCase flag is case-sensitive. It also accepts a
            // numeric string such as "2", even when no defined member has that value.
            if (ProcedureName != null && Enum.TryParse(ProcedureName, out procedure))
            {
                Procedure = procedure;
            }
            MaintenanceEnumerations.IdleState idleState;
            if (IdleStateStr != null && Enum.TryParse(IdleStateStr, out idleState))
            {
                CurrentIdleState = idleState;
            }

            MaintenanceEnumerations.ActionMode actionMode;
            if (ActionModeStr != null && Enum.TryParse(ActionModeStr, out actionMode))
            {
                ActionMode = actionMode;
            }
        }

        public int TaskId { get; set; }
        public MaintenanceEnumerations.MaintenanceTasks Procedure { get; set; }
        public MaintenanceEnumerations.IdleState CurrentIdleState { get; set; }
        public MaintenanceEnumerations.ActionMode ActionMode { get; set; }
    }
}
