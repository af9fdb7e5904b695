using System.Runtime.InteropServices;

namespace BackupAndRestoration.Interfaces
{
    /// <summary>
    /// Entry point that the agent's service (EPService) loads: start, stop, backup notifications and maintenance tasks
    /// </summary>
    [ComVisible(true)]
    [Guid("8F0C2B8E-6A52-4E0B-9D7A-3C1E1B5A9F01")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInvokeBackupAndRestoration
    {
        /// <summary>
        /// The callback given here receives completed maintenance tasks and restore results.
        /// </summary>
        void Invoke(IInvokeBackupAndRestorationManager invokeCallback);

        void Stop();

        void BackupNotificationRecord(long processId, int backupReason, string backupName, string originalName, string processPath, long backupTime, long processCreationTime);

        /// <summary>
        /// The result of the task is reported through OnMaintenanceTaskCompleted.
        /// </summary>
        void RunMaintenanceTask(int TaskId, string ActionModeStr, string TaskName, string state);
    }
}
