using System;
using System.Linq;
using System.Runtime.InteropServices;
using BackupAndRestoration.Brokers.Restore;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Interfaces;

namespace BackupAndRestoration
{
    #region BackupAndRestoration RestoreBlade Interface implementation
    /// <summary>
    /// COM clients reach this class only through IRestoreBladeActions, since
    /// ClassInterfaceType.None exposes no class interface. The GUID is its COM identity, so
    /// changing it breaks clients registered against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("AAEC02E4-51F9-44B1-8957-022A23567FCB")]
    [ClassInterface(ClassInterfaceType.None)]
    public class RestoreBladeActions : IRestoreBladeActions
    {
        #region Public Methods
        /// <summary>
        /// The function will be used by EDR-UI, Restore specific files by Incident ID request from interface
        /// Payload includes next attributes: Incident id, a flag that determines if they should be recovered to the original location,
        /// the alternate location they should be restored to in case that flag is false, and a boolean value that determines
        /// whether they should recover only the last version of files or all versions backed up on disk
        /// </summary>
        /// <param name="incident_id">Incident id to restore</param>
        /// <param name="isOrigLocation">whether to restore to original location or alternate location</param>
        /// <param name="restorationPath">Alternative restore location</param>
        /// <param name="isAllVersions">Restore all versions or just the last</param>
        /// <param name="requestSource"> Source of the request, should be one of RestoreBladeRequestSource enum.
        ///                              For this version it is EDR-UI Only. Additional services may request with other values</param>
        public void RestoreByIncidentId(string incident_id, bool isOrigLocation, string restorationPath, bool isAllVersions, string requestSource)
        {
            // Logged under the interface type so both entry points share one log source. Arguments
            // go to the broker unchecked, so null or empty values reach it as given.
            Logger.Instance.WriteLog(typeof(IRestoreBladeActions), EPNetUtils.Core.LogLevel.Verbose, "RestoreByIncidentId is called, incident_id={0}, isOrigLocation={1}, restorationPath={2}, isAllVersions={3}, requestSource={4}",incident_id, isOrigLocation, restorationPath, isAllVersions, requestSource);
            RestorationBroker.Instance.RestoreByIncidentId(incident_id, isOrigLocation, restorationPath, isAllVersions, requestSource);
        }

        /// <summary>
        /// The function will be used by EDR-UI, Restore specific files by Threshold Policy from interface
        /// Payload includes at list next attributes: Process Apid, Restoration Location
        /// </summary>
        /// <param name="apid">Process Apid</param>
        /// <param name="restorationPath">Alternative restore location</param>
        public void RestoreByPID(string apid, string restorationPath)
        {
            // Same pattern as RestoreByIncidentId: log every argument, then hand off to the shared
            // RestorationBroker with no validation here.
            Logger.Instance.WriteLog(typeof(IRestoreBladeActions), EPNetUtils.Core.LogLevel.Verbose, "RestoreByPID is called, Apid={0},restorationPath={1}", apid, restorationPath);
            RestorationBroker.Instance.RestoreByPID(apid, restorationPath);
        }
        #endregion
    }
    #endregion
}
