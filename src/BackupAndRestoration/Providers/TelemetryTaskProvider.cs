using BackupAndRestoration.Interfaces;
using BackupAndRestoration.SystemInternalProcedures;

namespace BackupAndRestoration.Providers
{
    class TelemetryTaskProvider : MaintenanceTasksProvider
    {
        public TelemetryTaskProvider(IMaintenanceTaskRequest req)
            : base(req)
        {
        }

        /// <summary>
        /// Runs the telemetry procedure to completion before raising FinishMaintenanceTask with the
        /// request's TaskId and result.
        /// </summary>
        public override void ProcessRequest()
        {
            var procedure = new TelemetryProcedure();
            MaintenanceEnumerations.MaintenanceResult result =
                procedure.ProcessTask(base.Request.ActionMode, base.Request.CurrentIdleState);

            var eventArgs = new FinishTaskArgs(base.Request.TaskId, result);
            // Without a subscriber the outcome is silently discarded.
            if (FinishMaintenanceTask != null)
                FinishMaintenanceTask(this, eventArgs);
        }

        public override event BackupAndRestoration.Interfaces.FinishTaskDelegate FinishMaintenanceTask;

        public override string GetTaskName()
        {
            return "BackupStatTelemetry";
        }
    }
}
