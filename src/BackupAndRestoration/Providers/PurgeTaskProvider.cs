/*
 * Runs the backup folder purge as a maintenance task: ProcessRequest passes the request's action
 * mode and idle state to PurgeProcedure, then reports its result through FinishMaintenanceTask.
 */
namespace BackupAndRestoration.Providers
{
    using BackupAndRestoration.Interfaces;
    using BackupAndRestoration.SystemInternalProcedures;

    class PurgeTaskProvider : MaintenanceTasksProvider
    {
        public PurgeTaskProvider(IMaintenanceTaskRequest req)
            : base(req)
        {
        }

        public override void ProcessRequest()
        {
            var purgeProcedure = new PurgeProcedure();
            MaintenanceEnumerations.MaintenanceResult result =
                purgeProcedure.ProcessTask(base.Request.ActionMode, base.Request.CurrentIdleState);

            // The finish event carries the request's task id with the result, and it is raised
            // only when a handler is attached, since raising it with none would throw
            // NullReferenceException.
            var eventArgs = new FinishTaskArgs(base.Request.TaskId, result);
            if (FinishMaintenanceTask != null)
                FinishMaintenanceTask(this, eventArgs);
        }

        public override event BackupAndRestoration.Interfaces.FinishTaskDelegate FinishMaintenanceTask;

        public override string GetTaskName()
        {
            return "PurgeBackupFolder";
        }
    }
}
