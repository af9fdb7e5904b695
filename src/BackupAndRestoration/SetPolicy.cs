using System;
using System.Linq;
using System.Runtime.InteropServices;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Policy;
using BackupAndRestoration.Threading;

namespace BackupAndRestoration
{
    #region BackupAndRestoration Policy Interface implementation
    /// <summary>
    /// COM-visible policy setter that writes into the BackupAndRestorationPolicy singleton. Other
    /// parts are told of changes only through Commit, except the anti-ransomware state, which
    /// SetBasicPolicy applies at once.
    /// </summary>
    [ComVisible(true)]
    [Guid("5344777D-A7C9-484D-9EEE-5B43B54DF464")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SetPolicy : ISetPolicy
    {
        #region Public Members
        /// <summary>
        /// API Support by policy from Blade's API, basic configuration will include next attributes: BackupDiskSpaceUsageGB, BackupTimeIntervalMinutes, PurgeTimeIntervalMinutes, BackupDiskSpaceCleanPercent, AntiRansomewareEnabled.
        /// </summary>
        /// <param name="antiRansomewareEnabled">Current policy for anti-ransomware</param>
        /// <param name="backupDiskSpaceUsageGB">Maximum Disk size for backup</param>
        /// <param name="backupTimeIntervalMinutes">Time interval between recurrent backups</param>
        public void SetBasicPolicy(bool antiRansomewareEnabled, double backupDiskSpaceUsageGB, int backupTimeIntervalMinutes, string restorationLocation, bool silentModeEnabled)
        {
            Logger.Instance.WriteLog(typeof(ISetPolicy), EPNetUtils.Core.LogLevel.Verbose, string.Format("SetBasicPolicy is called, parameters: antiRansomewareEnabled={0}, backupDiskSpaceUsageGB={1}, backupTimeIntervalMinutes={2}, restorationLocation={3}",
                antiRansomewareEnabled, backupDiskSpaceUsageGB, backupTimeIntervalMinutes, restorationLocation));

            // Values are stored without range checks. All five are assigned before the system
            // state is switched below.
            BackupAndRestorationPolicy.Instance.AntiRansomewareEnabled = antiRansomewareEnabled;
            BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB = backupDiskSpaceUsageGB;
            BackupAndRestorationPolicy.Instance.BackupTimeIntervalMinutes = backupTimeIntervalMinutes;
            BackupAndRestorationPolicy.Instance.RestorationLocation = restorationLocation;
            BackupAndRestorationPolicy.Instance.SilentModeEnabled = silentModeEnabled;

            //Update BKR System state according to antiRansomewareEnabled value
            if (BackupAndRestorationPolicy.Instance.AntiRansomewareEnabled)
            {
                // Continue or Stop is applied on every call, even when the enabled value has not
                // changed.
                SystemState.Continue();
            }
            else
            {
                SystemState.Stop();
            }

        }

        /// <summary>
        /// API Support by policy from Blade's API
        /// </summary>
        /// <param name="consistencyTimeIntervalMinutes">Time interval between recurrent consistency checking in case that BackupAndRestorationPolicy.AntiRansomewareEnabled is true</param>
        /// <param name="purgeOldFilesInDBMinutes">Time interval between recurrent check for old files in local cache to eliminate in case that BackupAndRestorationPolicy.AntiRansomewareEnabled is true</param>
        public void SetBasicCleaningProceduresPolicy(int consistencyTimeIntervalMinutes, int purgeOldFilesInDBMinutes)
        {
            Logger.Instance.WriteLog(typeof(ISetPolicy), EPNetUtils.Core.LogLevel.Verbose, string.Format("SetBasicCleaningProceduresPolicy is called, parameters: consistencyTimeIntervalMinutes={0}, purgeOldFilesInDBMinutes={1}",
                consistencyTimeIntervalMinutes, purgeOldFilesInDBMinutes));

            BackupAndRestorationPolicy.Instance.ConsistencyTimeIntervalMinutes = consistencyTimeIntervalMinutes;
            BackupAndRestorationPolicy.Instance.PurgeOldFilesInDBMinutes = purgeOldFilesInDBMinutes;
        }

        /// <summary>
        /// API Support by policy from Blade's API
        /// </summary>
        /// <param name="fileExtension">File extension that may be backup</param>
        /// <param name="maxSizeMB">Maximum size for specific file extension that should be backup</param>
        /// <param name="ignoreAssociatedApps">Boolean flag that indicates if this specific file type should be backup associated files</param>
        public void SetFileTypeExtensionsPolicy(string fileExtension, long maxSizeMB, bool ignoreAssociatedApps)
        {
            Logger.Instance.WriteLog(typeof(ISetPolicy), EPNetUtils.Core.LogLevel.Verbose, string.Format("SetFileTypeExtensionsPolicy is called, parameters: fileExtension={0}, maxSizeMB={1}, ignoreAssociatedApps={2}",
                fileExtension, maxSizeMB, ignoreAssociatedApps));

            // A null or empty extension is ignored. The first attributes registered for an
            // extension win, and a repeated extension is not updated.
            if (!string.IsNullOrEmpty(fileExtension) && !BackupAndRestorationPolicy.Instance.BackupFileTypeExtensions.ContainsKey(fileExtension))
            {
                BackupFileTypeAttributes backupFileTypeAttributes = new BackupFileTypeAttributes(maxSizeMB, ignoreAssociatedApps);
                BackupAndRestorationPolicy.Instance.BackupFileTypeExtensions.Add(fileExtension, backupFileTypeAttributes);
            }
        }

        /// <summary>
        /// API Support by policy from Blade's API
        /// </summary>
        /// <param name="fileName">Process File Name that should be excluded</param>
        /// <param name="originalFileName">Process Original File Name that should be excluded</param>
        /// <param name="md5">Process md5 that should be excluded</param>
        /// <param name="signer">Process signer that should be excluded</param>
        public void SetBackupProcessExclusions(string fileName, string originalFileName, string md5, string signer)
        {
            Logger.Instance.WriteLog(typeof(ISetPolicy), EPNetUtils.Core.LogLevel.Verbose, string.Format("SetBackupProcessExclusions is called, parameters: fileName={0}, originalFileName={1}, md5={2}, signer={3}",
                fileName, originalFileName, md5, signer));

            // Appends without a duplicate check, so repeated calls add repeated entries. Nothing
            // in this class clears the list.
            BackupAndRestorationPolicy.Instance.BackupProcessExclusions.Add(new Exclusion(fileName, originalFileName, md5, signer));
        }

        /// <summary>
        /// API Support by policy from Blade's API
        /// </summary>
        /// <param name="path">Excluded path</param>
        /// <param name="recursive">recursive</param>
        public void SetBackupFolderExclusion(string path, bool recursive)
        {
            Logger.Instance.WriteLog(typeof(ISetPolicy), EPNetUtils.Core.LogLevel.Verbose, string.Format("SetBackupFolderExclusion is called, parameters: path={0}, recursive={1}",
                path, recursive));

            // Also appended without a duplicate check, so the same path can appear more than once.
            BackupAndRestorationPolicy.Instance.BackupFolderExclusions.Add(new FolderExclusion(path, recursive));
        }

        /// <summary>
        /// API Support by policy from Blade's API
        /// </summary>
        public void Commit()
        {
            Logger.Instance.WriteLog(typeof(ISetPolicy), EPNetUtils.Core.LogLevel.Verbose, "Commit is called");
            // Call this after all the Set* calls of one policy batch, so listeners see the
            // complete policy.
            BackupAndRestorationPolicy.Instance.SetPolicyChange();
        }

        #endregion
    }
    #endregion
}
