using System;
using BackupAndRestoration.SystemInternalProcedures;
using static BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations;

namespace BackupAndRestoration.Interfaces
{
    public delegate void FinishTaskDelegate(IMaintenanceTasksProvider sender, FinishTaskArgs args);

    /// <summary>
    /// A maintenance task that the maintenance tasks queue listener runs
    /// </summary>
    public interface IMaintenanceTasksProvider
    {
        /// <summary>
        /// Runs the task. When it is done, FinishMaintenanceTask is raised with the task's id.
        /// </summary>
        void ProcessRequest();

        event FinishTaskDelegate FinishMaintenanceTask;

        string GetTaskName();
    }

    /// <summary>
    /// A maintenance task as the main service asked for it
    /// </summary>
    public interface IMaintenanceTaskRequest
    {
        int TaskId { get; }
        MaintenanceTasks Procedure { get; }
        IdleState CurrentIdleState { get; }
        ActionMode ActionMode { get; }
    }

    /// <summary>
    /// This class contains the properties that is returned when specific maintenance task is done.
    /// </summary>
    public class FinishTaskArgs : EventArgs
    {
        /// <summary>
        /// This stays null when the task gives no description.
        /// </summary>
        public string ResultDescription = null;

        /// <summary>
        /// taskId ties the result to the TaskId of the request.
        /// </summary>
        public FinishTaskArgs(int taskId, MaintenanceResult result)
        {
            TaskId = taskId;
            Result = result;
        }

        public int TaskId { get; set; }
        public MaintenanceResult Result { get; set; }

    }
}
