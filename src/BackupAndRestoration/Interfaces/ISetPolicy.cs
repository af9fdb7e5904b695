/*
 * COM interface, IUnknown-based, that sets policy through separate calls: basic settings, cleaning
 * intervals, and per-extension, process-exclusion and folder-exclusion entries, plus Commit.
 */
using System.Runtime.InteropServices;

namespace BackupAndRestoration.Interfaces
{
    /// <summary>
    /// Policy of the Blade's API
    /// </summary>
    [ComVisible(true)]
    [Guid("8F0C2B8E-6A52-4E0B-9D7A-3C1E1B5A9F04")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISetPolicy
    {
        /// <summary>
        /// Units are carried only by the parameter names: gigabytes as a double and minutes as an
        /// int, so callers convert before calling.
        /// </summary>
        void SetBasicPolicy(bool antiRansomewareEnabled, double backupDiskSpaceUsageGB, int backupTimeIntervalMinutes, string restorationLocation, bool silentModeEnabled);

        void SetBasicCleaningProceduresPolicy(int consistencyTimeIntervalMinutes, int purgeOldFilesInDBMinutes);

        void SetFileTypeExtensionsPolicy(string fileExtension, long maxSizeMB, bool ignoreAssociatedApps);

        void SetBackupProcessExclusions(string fileName, string originalFileName, string md5, string signer);

        void SetBackupFolderExclusion(string path, bool recursive);

        void Commit();
    }
}
