/*
 * Abstract base for maintenance tasks that keeps the request passed at construction; subclasses
 * run the work in ProcessRequest, report through FinishMaintenanceTask and name themselves in
 * GetTaskName.
 */
namespace BackupAndRestoration.Providers
{
    using BackupAndRestoration.Interfaces;

    public abstract class MaintenanceTasksProvider : IMaintenanceTasksProvider
    {
        public abstract void ProcessRequest();

        public MaintenanceTasksProvider(IMaintenanceTaskRequest req)
        {
            this.Request = req;
        }

        public IMaintenanceTaskRequest Request { get; set; }

        public abstract event BackupAndRestoration.Interfaces.FinishTaskDelegate FinishMaintenanceTask;

        public abstract string GetTaskName();
    }
}
