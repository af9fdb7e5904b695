/*
 * Restores backed-up files, given record IDs, to their original folder, a custom or default
 * folder, a policy folder or a network share. Process checks the request and passes the IDs to
 * Recovery, which wraps each one in a RestorationEntity and calls RecoveryAndUpdateEntities. That
 * method reads backup and original paths from the database, has fillRestoreDetails and
 * GetRestorePathByLocation choose each destination, copies the file and records a per-file
 * RestoreStatus. State lasting for the provider's lifetime is a per-folder network access cache
 * and a flag that limits the base-folder auto-increment to the first file that needs it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BackupAndRestoration.Entities.RestorationRequests;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Interfaces;

namespace BackupAndRestoration.Providers
{
    using BackupAndRestoration.DataLayer;
    using BackupAndRestoration.Entities;
    using BackupAndRestoration.Globals;
    using BackupAndRestoration.Helpers;
    using BackupAndRestoration.Policy;

    public class RecoveryProvider : BaseProvider
    {
        #region ctor
        /// <summary>
        /// Set after the first auto-increment attempt in either the Symbolic or the Custom case,
        /// even if that attempt throws, so later files reuse the already rewritten request
        /// location.
        /// </summary>
        private bool _incrementDone = false;
        public RecoveryProvider(IBaseRestoreRequest request): base(request)
        {
            this.networkDirAccess = new Dictionary<string, RestoreEnumerations.DirectoryAccess>();
        }
        #endregion

        /// <summary>
        /// When true, the first Symbolic or Custom destination asks
        /// PathHelper.AutoIncrementDirectory for a new base folder and writes it back into the
        /// request.
        /// </summary>
        public Boolean AutoIncrementPathOnCustomLocation { get; set; }

        /// <summary>
        /// Network folder path mapped to its access result; written by the Network case of
        /// GetRestorePathByLocation and read before copying to decide on impersonation. Keys
        /// compare case-sensitively (default comparer).
        /// </summary>
        Dictionary<string, RestoreEnumerations.DirectoryAccess> networkDirAccess = null;
        string _currentSid = null;
        /// <summary>
        /// Fails with a message when the request is not a RecoveryRequestEntity or has no IDs;
        /// otherwise reports success whatever the per-file outcomes, with ItemsProcessed counting
        /// every ID, restored or not.
        /// </summary>
        protected override FinishEventArgs Process()
        {
            RecoveryRequestEntity request = Request as RecoveryRequestEntity;
            FinishEventArgs retVal = new FinishEventArgs();

            if ((request == null) || (request.RecoveryRIDs == null) || (request.RecoveryRIDs.Length == 0))
            {
                retVal.FailedMessage = "RecoveryProvider - RId's array is empty";
                return retVal;
            }

            List<RestorationEntity> recoveryFilesInfo = Recovery(request.RecoveryRIDs);
            retVal.ItemsProcessed = recoveryFilesInfo.Count;
            retVal.Data = recoveryFilesInfo;

            retVal.IsSuccess = true;
            return retVal;
        }

        /// <summary>
        /// Gets the recovery files information.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <returns></returns>
        public List<RestorationEntity> Recovery(string[] ids)
        {
            // One entity per ID, in input order; duplicate IDs give duplicate entities, which
            // affects the FindLast match below.
            List<RestorationEntity> recoveryFiles = new List<RestorationEntity>(ids.Length);

            foreach (string id in ids)
            {
                recoveryFiles.Add(new RestorationEntity(id));
            }

            RecoveryAndUpdateEntities(recoveryFiles);

            return recoveryFiles;
        }

        /// <summary>
        /// Recoveries the and update entities.
        /// </summary>
        /// <param name="lstRecovery">The LST recovery.</param>
        public void RecoveryAndUpdateEntities(List<RestorationEntity> lstRecovery)
        {
            // First pass: entities whose OperationRID is "-1" get their final status here and are
            // left out of the database query.
            foreach (RestorationEntity fileInfoItem in lstRecovery)
            {
                if (fileInfoItem.OperationRID == "-1")
                {
                    if (fileInfoItem.IsNotBackedUpByPolicy)
                    {
                        fileInfoItem.RestoreStatus = RestoreEnumerations.RestoreItemStatus.NotBackedUpByPolicy;
                    }
                    else
                    {
                        fileInfoItem.RestoreStatus = RestoreEnumerations.RestoreItemStatus.NotFoundInDB;
                    }

                    Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.DEBUG, "No restore are performed for file [{0}], the reason is [{1}]", fileInfoItem.OriginalPath, fileInfoItem.ResultDescription);
                }
            }

            // The remaining IDs go to the query as one comma-joined argument.
            string[] ids = lstRecovery.Where(item => item.OperationRID != "-1").Select(item => item.OperationRID).ToArray();
            Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.DEBUG, "Recovery is called for id's={0}", string.Join(", ", ids));

            // make sure that the source or destination folder isn't a reparese point of any kind (symbolic link, junction)
            bool isCustomLocationLinked = false;
            // Link checks run once per call, not per file; the custom location is checked only
            // when the request targets it and otherwise counts as not linked.
            if (Request.RestoreLocation == RestoreEnumerations.RestoreLocation.Custom)
            {
                isCustomLocationLinked = hasReparsePoint(Request.CustomRestoreLocation, true);
            }

            // The fixed default folder is checked because fillRestoreDetails falls back to it when
            // its own RestoredFiles folder is linked; if both are linked the file ends as
            // SymbolicError.
            bool isDefaultLocationLinked = hasReparsePoint(@"C:\RestoredFiles", true);


            IEnumerable<System.Collections.Specialized.NameValueCollection> dt = null;
            using (BackupRestoreDataAccess dataAccess = new BackupRestoreDataAccess())
            {
                dt = dataAccess.Connection.ExecuteReader(DataAccessConstants.SQLCommands.GetOriginalAndBackupDataByOriginalRIDs, string.Join(",", ids));
                foreach (var row in dt)
                {
                    // Each row updates the last entity with that RID, so with duplicate IDs
                    // earlier copies keep their initial status; rows without a matching entity are
                    // ignored.
                    RestorationEntity recoveryFile = lstRecovery.FindLast(item => item.OperationRID == row["RID"]);
                    if (recoveryFile != null)
                    {
                        if (recoveryFile.IsNotBackedUpByPolicy)
                        {
                            recoveryFile.RestoreStatus = RestoreEnumerations.RestoreItemStatus.NotBackedUpByPolicy;
                            Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.DEBUG, "No restore are performed for file [{0}], the reason is [{1}]", recoveryFile.OriginalPath, recoveryFile.ResultDescription);
                            continue;
                        }

                        // Built before the try so the catch can log it.
                        string backupFullPath = System.IO.Path.Combine(row["Bck_FilePath"], row["Bck_FileName"]);
                        try
                        {
                            // Must precede fillRestoreDetails, which reads RequestLocation to pick
                            // the base folder and may switch it to Network.
                            recoveryFile.RequestLocation = Request.RestoreLocation;
                            string originalFullPath = System.IO.Path.Combine(row["Org_FilePath"], row["Org_FileName"]);
                            // Sets RestoreDestination and ActualRestoreLocation and, for linked
                            // paths, a Symbolic or SymbolicError status that the checks below rely
                            // on.
                            fillRestoreDetails(row["Org_FilePath"], row["Org_FileName"], isCustomLocationLinked, isDefaultLocationLinked, recoveryFile);
                            recoveryFile.BackupPath = backupFullPath;
                            recoveryFile.OriginalPath = originalFullPath;

                            long lngBackupTime = 0;
                            // BackupTime keeps its previous value when the column does not parse
                            // as a long.
                            if (long.TryParse(row["BackupTime"], out lngBackupTime)) recoveryFile.BackupTime = lngBackupTime;

                            if (recoveryFile.RestoreStatus == RestoreEnumerations.RestoreItemStatus.SymbolicError)
                            {
                                Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.DEBUG, "No restore are performed for file [{0}], the reason is [{1}]", originalFullPath, recoveryFile.ResultDescription);
                                continue;
                            }

                            if ((backupFullPath == null) || (originalFullPath == null))
                            {
                                recoveryFile.RestoreStatus = RestoreEnumerations.RestoreItemStatus.BackupFileNotFound;
                                continue;
                            }

                            if (!File.Exists(backupFullPath))
                            {
                                recoveryFile.RestoreStatus = RestoreEnumerations.RestoreItemStatus.BackupFileNotFound;
                                continue;
                            }

                            // Impersonation applies only to network destinations whose directory
                            // was cached as RequiresImperonsation.
                            bool requiresImpersonation = false;
                            if (recoveryFile.ActualRestoreLocation == RestoreEnumerations.RestoreLocation.Network)
                            {
                                string destinationDirectory = Path.GetDirectoryName(recoveryFile.RestoreDestination);
                                if (this.networkDirAccess.ContainsKey(destinationDirectory))
                                {
                                    requiresImpersonation = this.networkDirAccess[destinationDirectory] == RestoreEnumerations.DirectoryAccess.RequiresImperonsation;
                                }
                            }

                            if (Request.RestoreAllVersions == false)
                            {
                                FileHelper.Copy(backupFullPath, recoveryFile.RestoreDestination, true, requiresImpersonation, true);
                            }
                            else
                            {
                                // Finds a free name by adding a counter to the original name; if
                                // report.docx exists it tries report_1.docx, then report_2.docx,
                                // each built from basePath so suffixes do not stack.
                                int fileVersionCounter = 0;
                                string basePath = recoveryFile.RestoreDestination;
                                while (File.Exists(recoveryFile.RestoreDestination))
                                {
                                    fileVersionCounter++;

                                    string fileName = String.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(basePath), fileVersionCounter, Path.GetExtension(basePath));

                                    recoveryFile.RestoreDestination = Path.Combine(Path.GetDirectoryName(basePath), fileName);
                                }

                                FileHelper.Copy(backupFullPath, recoveryFile.RestoreDestination, false, requiresImpersonation, true);
                            }

                            recoveryFile.RestoreTime = EpochConverter.ConvertDateTimeToLong(DateTime.Now);
                            // A Symbolic status survives a successful copy, marking a file
                            // redirected away from a linked path; any other status becomes
                            // Success.
                            if (recoveryFile.RestoreStatus != RestoreEnumerations.RestoreItemStatus.Symbolic)
                            {
                                recoveryFile.RestoreStatus = RestoreEnumerations.RestoreItemStatus.Success;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure is recorded as GeneralError and logged with both paths,
                            // and the loop goes on to the next row.
                            recoveryFile.RestoreStatus = RestoreEnumerations.RestoreItemStatus.GeneralError;
                            Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.ERROR, "file failed to copy from '{0}' to '{1}', Exception={2}", backupFullPath, recoveryFile.RestoreDestination, ex.ToString());
                        }
                    }
                }
            }

            // The whole list, skipped and failed files included, is raised with IsSuccess true;
            // per-file results live only in RestoreStatus.
            FinishEventArgs args = new FinishEventArgs()
            {
                IsSuccess = true,
                Data = lstRecovery,
            };
            this.OnUpdate(args);
        }

        /// <summary>
        /// Uses the library reparse-point check and, if it throws, falls back to reading file
        /// attributes directly.
        /// </summary>
        private bool hasReparsePoint(string path, bool checkParentDir)
        {
            try
            {
                return EPNetUtils.Helper.FileSecurity.ReparsePointHelper.Exists(path, checkParentDir);
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.DEBUG, "Reparse point check failed for [{0}], checking attributes directly, Exception={1}", path, ex.ToString());
                return hasReparsePointAttribute(path, checkParentDir);
            }
        }

        /// <summary>
        /// Walks upward from the full path while checkParentDir is set, returning true at the first
        /// existing entry with the ReparsePoint attribute; for C:\A\B\f.txt it checks f.txt,
        /// C:\A\B, C:\A, then C:\, whose parent is null. Missing entries are skipped, and any
        /// exception returns true, so an unreadable path counts as linked.
        /// </summary>
        private static bool hasReparsePointAttribute(string path, bool checkParentDir)
        {
            try
            {
                string current = Path.GetFullPath(path);
                while (!string.IsNullOrEmpty(current))
                {
                    if (File.Exists(current) || Directory.Exists(current))
                    {
                        if ((File.GetAttributes(current) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                        {
                            return true;
                        }
                    }

                    if (!checkParentDir)
                    {
                        break;
                    }

                    current = Path.GetDirectoryName(current);
                }

                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// The base is the custom location for Custom requests, otherwise the original folder. If
        /// the custom location or the target is linked, the file is marked Symbolic and sent to a
        /// RestoredFiles subfolder of the base. If that subfolder is linked too, it goes to the
        /// default restore location, or becomes SymbolicError when the fixed default folder is also
        /// linked.
        /// </summary>
        private void fillRestoreDetails(string dirPath, string fileName, bool isCustomLocationLinked, bool isDefaultLocationLinked, RestorationEntity recoveryFile)
        {
            string basePath = null;
            if (recoveryFile.RequestLocation == RestoreEnumerations.RestoreLocation.Custom)
            {
                basePath = Request.CustomRestoreLocation;
            }
            else
            {
                basePath = dirPath;
            }

            string fullPath = Path.Combine(basePath, fileName);
            if (isCustomLocationLinked || hasReparsePoint(fullPath, true))
            {
                recoveryFile.RestoreStatus = RestoreEnumerations.RestoreItemStatus.Symbolic;

                string origPath = Path.Combine(basePath, "RestoredFiles");

                if (hasReparsePoint(origPath, true))
                {
                    if (isDefaultLocationLinked)
                    {
                        recoveryFile.RestoreStatus = RestoreEnumerations.RestoreItemStatus.SymbolicError;

                        // we don't need this value, so we return empty
                        fullPath = "";
                    }
                    else
                    {
                        // the "RestoredFiles" folder is linked, so the file is restored to the default restore location instead
                        fullPath = GetRestorePathByLocation(RestoreEnumerations.RestoreLocation.Symbolic, dirPath, fileName, recoveryFile);
                    }
                }
                else
                {
                    // use the "RestoredFiles" folder as the new restore destination
                    fullPath = GetRestorePathByLocation(RestoreEnumerations.RestoreLocation.Original, origPath, fileName, recoveryFile);
                }
            }
            else
            {
                // Unlinked files pass the original folder, which the Custom and Policy cases
                // mirror under their roots.
                fullPath = GetRestorePathByLocation(recoveryFile.RequestLocation, dirPath, fileName, recoveryFile);
            }

            recoveryFile.RestoreDestination = fullPath;
        }

        /// <summary>
        /// Follows a fallback chain: Symbolic and Custom fall to Policy when their folder cannot be
        /// created, and Policy falls to default. Default goes to Network when an alternate path is
        /// set, and a denied Network folder returns to default. Values without a case of their own,
        /// such as Original, take default. ActualRestoreLocation records where the chain ended.
        /// </summary>
        private string GetRestorePathByLocation(RestoreEnumerations.RestoreLocation location, string filePath, string fileName, RestorationEntity recoveryFile)
        {
            switch (location)
            {
                case RestoreEnumerations.RestoreLocation.Symbolic:
                    if (AutoIncrementPathOnCustomLocation && !_incrementDone)
                    {
                        try
                        {
                            string basePath = Request.DefaultRestoreLocation;
                            if (PathHelper.AutoIncrementDirectory(ref basePath))
                            {
                                Request.DefaultRestoreLocation = basePath;
                            }
                        }
                       finally
                        {
                            _incrementDone = true;
                        }
                    }

                    // Mirrors the original folder under the default restore location; Policy is
                    // tried if that directory cannot be created.
                    var pathForFile = GenerateHierarchyPath(Request.DefaultRestoreLocation, filePath);
                    if(!DirectoryHelper.CreateDirectory(pathForFile))
                    {
                        goto case RestoreEnumerations.RestoreLocation.Policy;
                    }

                    var retPath = Path.Combine(pathForFile, fileName);
                    recoveryFile.ActualRestoreLocation = RestoreEnumerations.RestoreLocation.Symbolic;
                    return retPath;

                case RestoreEnumerations.RestoreLocation.Custom:
                    if (AutoIncrementPathOnCustomLocation && !_incrementDone)
                    {
                        try
                        {
                            // For Custom, the auto-increment base is the RestoredFiles subfolder,
                            // and the request is updated only when AutoIncrementDirectory returns
                            // true.
                            string basePath = Path.Combine(Request.CustomRestoreLocation, "RestoredFiles");
                            if (PathHelper.AutoIncrementDirectory(ref basePath))
                            {
                                Request.CustomRestoreLocation = basePath;
                            }
                        }
                        finally
                        {
                            _incrementDone = true;
                        }
                    }

                    pathForFile = GenerateHierarchyPath(Request.CustomRestoreLocation, filePath);
                    if (!DirectoryHelper.CreateDirectory(pathForFile))
                    {
                        goto case RestoreEnumerations.RestoreLocation.Policy;
                    }

                    retPath = Path.Combine(pathForFile, fileName);
                    recoveryFile.ActualRestoreLocation = RestoreEnumerations.RestoreLocation.Custom;
                    return retPath;

                case RestoreEnumerations.RestoreLocation.Policy:
                    pathForFile = GenerateHierarchyPath(BackupAndRestorationPolicy.Instance.RestorationLocation, filePath);
                    if (!DirectoryHelper.CreateDirectory(pathForFile))
                    {
                        goto default;
                    }

                    retPath = Path.Combine(pathForFile, fileName);
                    recoveryFile.ActualRestoreLocation = RestoreEnumerations.RestoreLocation.Policy;
                    return retPath;

                default:
                    // A non-empty AlternatePath sends the unchanged filePath to the Network case
                    // and rewrites RequestLocation to Network.
                    if (!string.IsNullOrEmpty(recoveryFile.AlternatePath))
                    {
                        recoveryFile.RequestLocation = RestoreEnumerations.RestoreLocation.Network;
                        goto case RestoreEnumerations.RestoreLocation.Network;
                    }
                    else
                    {
                        // The result is not checked; this branch ends the chain.
                        DirectoryHelper.CreateDirectory(filePath);

                        retPath = Path.Combine(filePath, fileName);
                        // The constant's HasFlag is true when every bit of RemediationStatus is
                        // also in QuarantineAnyStatus; such paths go through AutoIncrementFullPath
                        // with "Restored".
                        if (RestoreEnumerations.RemediationStatus.QuarantineAnyStatus.HasFlag(recoveryFile.RemediationStatus))
                        {
                            PathHelper.AutoIncrementFullPath(ref retPath, true, "Restored");
                        }
                        recoveryFile.ActualRestoreLocation = RestoreEnumerations.RestoreLocation.Original;
                        return retPath;
                    }

                case RestoreEnumerations.RestoreLocation.Network:
                    // check if network source has access
                    RestoreEnumerations.DirectoryAccess isFolderGranted;
                    // Access is checked once per folder path and cached for later files.
                    if (!this.networkDirAccess.TryGetValue(filePath, out isFolderGranted))
                    {
                        string smbShare;
                        uint servicesData;
                        Exception accessError;
                        bool requiresImpersonation;
                        EPNetUtils.Helper.AccessControlTypeResult isAccessGranted;
                        isAccessGranted = EPNetUtils.Helper.FileSecurityHelper.HasWriteAccessToFolder(filePath, out requiresImpersonation, out smbShare, out servicesData, out accessError);
                        // Deny is cached as No, and the file falls back to default with filePath
                        // set to the alternate path. Clearing AlternatePath first keeps default
                        // from sending it back here, so the two cases cannot loop.
                        if (isAccessGranted == EPNetUtils.Helper.AccessControlTypeResult.Deny)
                        {
                            this.networkDirAccess[filePath] = RestoreEnumerations.DirectoryAccess.No;
                            filePath = recoveryFile.AlternatePath;
                            recoveryFile.AlternatePath = string.Empty;
                            goto default;
                        }

                        // Any result other than Deny counts as writable; the impersonation need is
                        // stored for the copy step.
                        if (requiresImpersonation)
                        {
                            this.networkDirAccess[filePath] = RestoreEnumerations.DirectoryAccess.RequiresImperonsation;
                        }
                        else
                        {
                            this.networkDirAccess[filePath] = RestoreEnumerations.DirectoryAccess.Yes;
                        }
                    }
                    else
                    {
                        // A cached No repeats the Deny fallback without checking again.
                        if (isFolderGranted == RestoreEnumerations.DirectoryAccess.No)
                        {
                            filePath = recoveryFile.AlternatePath;
                            recoveryFile.AlternatePath = string.Empty;
                            goto default;
                        }
                    }

                    retPath = Path.Combine(filePath, fileName);
                    if (RestoreEnumerations.RemediationStatus.QuarantineAnyStatus.HasFlag(recoveryFile.RemediationStatus))
                    {
                        PathHelper.AutoIncrementFullPath(ref retPath, true, "Restored");
                    }
                    recoveryFile.ActualRestoreLocation = RestoreEnumerations.RestoreLocation.Network;
                    return retPath;
            }
        }

        /// <summary>
        /// Drops colons and appends each segment to the root: root D:\Out with C:\Data\Docs gives
        /// D:\Out\C\Data\Docs, and \\srv\share\x gives D:\Out\srv\share\x.
        /// </summary>
        private string GenerateHierarchyPath(string pathRoot, string path)
        {
            string[] nodes = path.Replace(":", "").Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder str = new StringBuilder(pathRoot);
            foreach (String node in nodes)
            {
                if (!string.IsNullOrEmpty(node))
                {
                    str.AppendFormat("{0}{1}", Path.DirectorySeparatorChar, node);
                }
            }

            return str.ToString();
        }
    }
}
