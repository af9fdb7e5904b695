/*
 * Runs the database consistency procedure as a maintenance task: ProcessRequest passes the
 * request's action mode and idle state to ConsistencyProcedure, then reports the result together
 * with the request's task id through FinishMaintenanceTask.
 */
namespace BackupAndRestoration.Providers
{
    using BackupAndRestoration.Interfaces;
    using BackupAndRestoration.SystemInternalProcedures;

    class ConsistencyTaskProvider : MaintenanceTasksProvider
    {
        
        public ConsistencyTaskProvider(IMaintenanceTaskRequest req)
            : base(req)
        {
        }

        public override void ProcessRequest()
        {
            var consistencyProcedure = new ConsistencyProcedure();
            MaintenanceEnumerations.MaintenanceResult result =
                consistencyProcedure.ProcessTask(base.Request.ActionMode, base.Request.CurrentIdleState);

            var eventArgs = new FinishTaskArgs(base.Request.TaskId, result);
            // Raising an event that has no subscribers would throw NullReferenceException, so it
            // is raised only when a handler is attached.
            if (FinishMaintenanceTask != null)
                FinishMaintenanceTask(this, eventArgs);
        }

        public override event BackupAndRestoration.Interfaces.FinishTaskDelegate FinishMaintenanceTask;

        public override string GetTaskName()
        {
            return "ConsistencyWithDB";
        }
    }
}
