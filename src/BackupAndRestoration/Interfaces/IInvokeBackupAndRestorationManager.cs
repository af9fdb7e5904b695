using System.Runtime.InteropServices;

namespace BackupAndRestoration.Interfaces
{
    /// <summary>
    /// Callback that the agent's service implements and hands to Invoke
    /// </summary>
    [ComVisible(true)]
    [Guid("8F0C2B8E-6A52-4E0B-9D7A-3C1E1B5A9F02")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInvokeBackupAndRestorationManager
    {
        /// <summary>
        /// A maintenance task that RunMaintenanceTask started has finished
        /// </summary>
        void OnMaintenanceTaskCompleted(int taskId, string taskName, string result);

        /// <summary>
        /// Restore feedback: a restore request has finished; restoredItems is the JSON list of the items and their status
        /// </summary>
        void OnRestoreCompleted(string correlationId, bool isSuccess, string failedMessage, string restoredItems);
    }
}
