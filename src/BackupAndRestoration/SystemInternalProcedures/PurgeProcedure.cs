/*
 * Trims backup storage when the database total exceeds the policy's disk quota, or when a drive
 * holding backups is short of free space. The constructor checks free space once, and that flag
 * feeds every later threshold check and the purge target. Process walks purge candidate rows older
 * than the policy's age limit, deleting files and lowering the PurgeData total until enough bytes
 * are cleared. It then removes the database rows up to the last row reached. Finally it posts a
 * telemetry summary of the file extensions still recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Specialized;
using BackupAndRestoration.DataLayer;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Policy;
using static BackupAndRestoration.DataLayer.DataAccessConstants;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;
using Telemetry;

namespace BackupAndRestoration.SystemInternalProcedures
{
    /// <summary>
    /// purge files (according to PurgeOldFilesInDBMinutes) and clear space (according to PurgeClearPercent)
    /// </summary>
    public class PurgeProcedure : MaintenanceTaskProcedure
    {
        /// <summary>
        /// Set once by the constructor from the policy quota, so a later change in free space is
        /// not seen by this instance.
        /// </summary>
        private bool _hasEnoughSpaceForBackup = true;
        public PurgeProcedure()
        {
            //set PurgeData _filesSize
            double sizeInGB = ByteConverter.ConvertBytes(PurgeData.Instance.FilesSize, MaintenanceEnumerations.FileSizes.GB);

            // The quota in GB doubles as the free space that each backup drive must exceed.
            _hasEnoughSpaceForBackup = HasEnoughSpaceForBackup(BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB);
        }

        public override MaintenanceEnumerations.SystemInternalProcedures InternalProceduresType
        {
            get
            {
                return MaintenanceEnumerations.SystemInternalProcedures.PurgeProcedure;
            }
        }

        /// <summary>
        /// Returns true in every path; failures inside the purge or the telemetry post are logged,
        /// not reported.
        /// </summary>
        public override bool Process(object state)
        {
            var result = true;
            // The need is checked here as well as in ProcessTask. A direct RunProcess call with
            // nothing to purge therefore only logs.
            if (IsProcedureNeeded)
            {
                if (!_hasEnoughSpaceForBackup)
                {
                    Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "Not enough space on disk for backup!");
                }
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "PurgeProcedure is start to work, total files size in db: {0} bytes, {1} mb, {2} gb", PurgeData.Instance.FilesSize, ByteConverter.ConvertBytesToMB(PurgeData.Instance.FilesSize), ByteConverter.ConvertBytesToGB(PurgeData.Instance.FilesSize));
                int totalItemsDeleted = 0;
                int totalItems = 0;
                using (var sql = new BackupRestoreDataAccess())
                {
                    PurgeDetectFilesForDeletion(sql, ref totalItemsDeleted, ref totalItems);

                    // Reads the names and sizes left after the purge and summarises them per
                    // extension for telemetry.
                    var rows = sql.Connection.ExecuteReader(DataAccessConstants.SQLCommands.GetFileNamesAndSizes);
                    var fileExtensionsInfo = TelemetryProcedure.GetFileExtensionsInfo(rows);

                    // A telemetry failure is logged at debug level and does not change the result.
                    try
                    {
                        Logger.Instance.WriteLog(GetType(), LogLevel.DEBUG, "Sending backup purge telemetry..");

                        EPTelemetry.Instance.PostTelemetry(
                            BackupEnumerations.TelemetryInformation.BackupDBPurge, // BackupCategory.
                            "", // timeStr.
                            "", // Extensions.
                            fileExtensionsInfo.ToString(), // Extensions.
                            "", // MachineAddress.
                            "", // RemediationIndex.
                            "", // WeldeVel.
                            "", // FileState.
                            0, // OperationTypeCode.
                            0, // TotalCalls.
                            0, // TotalMongoInsertions.
                            0, // TotalMongoVioletInsertions.
                            0, // FileSizeMG.
                            0, // TotalDriverCalls.
                            0, // TotalNetworkDBInsertions.
                            0, // IdleState.
                            0, // TaskPolicyMin.
                            "" // ClientID.
                        );
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.WriteLog(GetType(), LogLevel.DEBUG, "Telemetry post failed. Error is " + ex.Message);
                    }
                }
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "PurgeProcedure has finished, total rows scaned: {0} , total rows deleted: {1}", totalItems, totalItemsDeleted);
            }
            else
            {
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "PurgeProcedure is finish, no need purge for now.");
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "DataBase FilesSize {0} gb, Policy BackupDiskSpaceUsageGB = {1}", ByteConverter.ConvertBytes(PurgeData.Instance.FilesSize, MaintenanceEnumerations.FileSizes.GB), BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB);
            }
            return result;
        }

        public override bool IsProcedureNeeded
        {
            get
            {
                double sizeInGB = ByteConverter.ConvertBytes(PurgeData.Instance.FilesSize, MaintenanceEnumerations.FileSizes.GB);

                // With a 10 GB quota this holds from 10 GB stored. When the flag says space is
                // short, any stored data at all is enough.
                return (sizeInGB >= BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB) || (!_hasEnoughSpaceForBackup && sizeInGB > 0);
            }
        }

        public override bool IsProcedureUrgent
        {
            get
            {
                double sizeInGB = ByteConverter.ConvertBytes(PurgeData.Instance.FilesSize, MaintenanceEnumerations.FileSizes.GB);
                // Quota plus a fifth: 12 GB for a 10 GB quota.
                double sizeLimit = BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB + BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB / 5;

                return (sizeInGB >= sizeLimit) || (!_hasEnoughSpaceForBackup && sizeInGB > 0);
            }
        }

        public override bool IsProcedureCritical
        {
            get
            {
                double sizeInGB = ByteConverter.ConvertBytes(PurgeData.Instance.FilesSize, MaintenanceEnumerations.FileSizes.GB);
                // Quota plus a half: 15 GB for a 10 GB quota.
                double sizeLimit = BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB + BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB / 2;

                return (sizeInGB >= sizeLimit) || (!_hasEnoughSpaceForBackup && sizeInGB > 0);
            }
        }

        /// <summary>
        /// Deletes backup files for rows older than PurgeOldFilesInDBMinutes until the bytes
        /// cleared exceed a target, then removes the matching database rows. The target brings the
        /// total down to the quota minus PurgeClearPercent of it. With a 10 GB quota, 20 percent
        /// and 9.5 GB stored, newMaximum is 8 GB and the target is 1.5 GB.
        /// </summary>
        protected void PurgeDetectFilesForDeletion(SqliteAccess sql, ref int totalItemsDeleted, ref int totalItems)
        {
            DateTime oldestTime = DateTime.Now.AddMinutes(-(BackupAndRestorationPolicy.Instance.PurgeOldFilesInDBMinutes));

            IEnumerable<NameValueCollection> rows =
                sql.Connection.ExecuteReader(DataAccessConstants.SQLCommands.GetPurgeFiles,
                    EpochConverter.ConvertDateTimeToLong(oldestTime));

            double sizeToClear = BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB * BackupAndRestorationPolicy.Instance.PurgeClearPercent / 100;
            double newMaximum = BackupAndRestorationPolicy.Instance.BackupDiskSpaceUsageGB - sizeToClear;

            double purgeOverSizeInBytes = PurgeData.Instance.FilesSize - ByteConverter.ConvertGBToBytes(newMaximum);
            // When space is short but the total is already under the new maximum, the target
            // becomes everything stored, so every eligible row can be taken.
            if (!_hasEnoughSpaceForBackup && purgeOverSizeInBytes <= 0)
            {
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "PurgeProcedure started due to low disk space.");
                purgeOverSizeInBytes = PurgeData.Instance.FilesSize;
            }
            Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "PurgeProcedure, total size we need to delete = {0} bytes, {1} mb, {2} gb", purgeOverSizeInBytes, ByteConverter.ConvertBytesToMB(purgeOverSizeInBytes), ByteConverter.ConvertBytesToGB(purgeOverSizeInBytes));

            double bytesHasBeenDeleted = 0;

            long lastRowToDelete = 0;

            // A negative target makes the first check break at once, leaving lastRowToDelete at 0.
            // The check is strict and comes before each row, so the row that pushes the cleared
            // bytes past the target is still purged.
            foreach (var row in rows)
            {
                try
                {
                    if (bytesHasBeenDeleted > purgeOverSizeInBytes)
                    {
                        break;
                    }
                    if (row == null)
                    {
                        continue;
                    }

                    // An unparsable RID throws into the catch below, so that row is skipped
                    // without being counted.
                    lastRowToDelete = Int64.Parse(row["RID"]);


                    totalItems++;
                    long fileSize = 0;
                    //The row is deleted whether or not its file is still there
                    if (Int64.TryParse(row["FileSize"], out fileSize))
                    {
                        // The in-memory total drops as soon as the size parses. A row whose size
                        // does not parse is still purged but leaves the total and the cleared
                        // bytes unchanged.
                        PurgeData.Instance.UpdateTotalFilesSize(fileSize * -1);
                        bytesHasBeenDeleted += fileSize;
                    }
                    //If file is exist, delete it from system
                    string fullBackupFileName = Path.Combine(row["BackupDirPath"], row["BackupFileName"]);
                    // totalItemsDeleted counts files actually removed from disk, while totalItems
                    // counts every row reached.
                    if (File.Exists(fullBackupFileName))
                    {
                        // delete backup file
                        File.Delete(fullBackupFileName);
                        totalItemsDeleted++;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteLog(GetType(), LogLevel.ERROR, "Error parsing row" + ex.Message);
                }
            }

            // Runs even when no row was reached, with RID 0.
            PurgeDeleteFiles(sql, lastRowToDelete);
        }

        /// <summary>
        /// Stages rows in a temp table up to the given operation RID and deletes operations in that
        /// range. It then runs the OrgFiles, backup-file and process deletions, in that order. A
        /// failure stops the sequence and is logged. The temp table is emptied first, so leftovers
        /// cannot join the staging, and emptied again in finally either way.
        /// </summary>
        private void PurgeDeleteFiles(SqliteAccess sql, long lastOperationRID)
        {
            int rowsEffected = 0;
            Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "Start Deleting rows from DB , removing operations.RID  <= {0}", lastOperationRID);
            try
            {
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "Delete Temp");
                rowsEffected = sql.Connection.Execute(DataAccessConstants.SQLCommands.PurgeDeleteTemp);
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "{0} Rows Effected ", rowsEffected);

                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "Insert into Temp Table");
                rowsEffected = sql.Connection.Execute(DataAccessConstants.SQLCommands.PurgeInsertIntoTemp, lastOperationRID);
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "{0} Rows Effected ", rowsEffected);

                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "Delete Operations");
                rowsEffected = sql.Connection.Execute(DataAccessConstants.SQLCommands.PurgeDeleteOperations, lastOperationRID);
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "{0} Rows Effected ", rowsEffected);

                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "Delete OrgFiles");
                rowsEffected = sql.Connection.Execute(DataAccessConstants.SQLCommands.PurgeDeleteOrgFiles);
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "{0} Rows Effected ", rowsEffected);

                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "Delete Backups");
                rowsEffected = sql.Connection.Execute(DataAccessConstants.SQLCommands.PurgeDeletebckFiles);
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "{0} Rows Effected ", rowsEffected);

                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "Delete Process");
                rowsEffected = sql.Connection.Execute(DataAccessConstants.SQLCommands.PurgeDeleteProcess);
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "{0} Rows Effected ", rowsEffected);
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat(GetType(), "Error Delete Rows From DB" + ex.Message);
            }
            finally
            {
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "Delete Temp");
                rowsEffected = sql.Connection.Execute(DataAccessConstants.SQLCommands.PurgeDeleteTemp);
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.DEBUG, "{0} Rows Effected ", rowsEffected);
            }
        }
        /// <summary>
        /// A request of zero or less always passes. Otherwise each ready drive whose root holds the
        /// backup folder must have more free space than requested: asking 50 GB when a drive has 40
        /// GB free returns false. If drive enumeration throws, the error is logged and the answer
        /// is true.
        /// </summary>
        private bool HasEnoughSpaceForBackup(double requestedSpaceForBackupGB)
        {
            if (requestedSpaceForBackupGB <= 0)
            {
                return true;
            }

            try
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives();

                foreach (DriveInfo d in allDrives)
                {
                    if (d.IsReady == true && Directory.Exists(string.Format(@"{0}\SandBlastBackup", d.Name.TrimEnd('\\', '/'))))
                    {
                        double totalFreeSpaceGB = ByteConverter.ConvertBytes(d.TotalFreeSpace, MaintenanceEnumerations.FileSizes.GB);
                        if (totalFreeSpaceGB <= requestedSpaceForBackupGB)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(typeof(PurgeProcedure), LogLevel.ERROR,
                    "Failed to calculate total free space on the disk. Error: {0}", ex.ToString());
            }

            return true;
        }


    }
}
