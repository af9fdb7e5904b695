using System;
using BackupAndRestoration.SystemInternalProcedures;
using BackupAndRestoration.SystemInternalProcedures.MaintenanceEnumerations;

namespace BackupAndRestoration.Interfaces
{
    /// <summary>
    /// This class contains the properties that is returned when specific maintenance task is done.
    /// </summary>
    public class FinishTaskArgs : EventArgs
    {
        public string ResultDescription = null;

        public FinishTaskArgs(int taskId, MaintenanceResult result)
        {
            TaskId = taskId;
            Result = result;
        }

        public int TaskId { get; set; }
        public MaintenanceResult Result { get; set; }

    }
}
