/*
 * COM interface, IUnknown-based, through which restores are requested either for an incident's
 * files or by an apid, each with a target path.
 */
using System.Runtime.InteropServices;

namespace BackupAndRestoration.Interfaces
{
    /// <summary>
    /// Restore requests of the EDR UI
    /// </summary>
    [ComVisible(true)]
    [Guid("8F0C2B8E-6A52-4E0B-9D7A-3C1E1B5A9F03")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRestoreBladeActions
    {
        void RestoreByIncidentId(string incident_id, bool isOrigLocation, string restorationPath, bool isAllVersions, string requestSource);

        void RestoreByPID(string apid, string restorationPath);
    }
}
