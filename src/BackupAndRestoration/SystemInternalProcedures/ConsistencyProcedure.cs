/*
 * Removes files in each drive's backup folder that have no matching backup record in the database,
 * and judges whether that cleanup is due. Process scans the top level of the folder on every drive
 * listed by DriverInfoHelper and keeps files older than an hour as candidates. It then reads all
 * backup file names from the database once and deletes the candidates whose names are absent.
 * PrepareForProcess sums the bytes currently on disk into ActualSize. The three threshold
 * properties compare that sum with the running database total held by PurgeData, so
 * PrepareForProcess must run before they are read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using BackupAndRestoration.DataLayer;
using BackupAndRestoration.Extensions;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Policy;
using static BackupAndRestoration.DataLayer.DataAccessConstants;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;
using EPNetUtils.Helper;

namespace BackupAndRestoration.SystemInternalProcedures
{
    /// <summary>
    /// 1. get all sandboxed files candidates for deletion - files created more than 60 minutes ago
    /// 2. check which of the candidates are in the db
    /// 3. delete files not in db from disk
    /// </summary>
    public class ConsistencyProcedure : MaintenanceTaskProcedure
    {
        public ConsistencyProcedure()
        {
        }

        public override MaintenanceEnumerations.SystemInternalProcedures InternalProceduresType
        {
            get
            {
                return MaintenanceEnumerations.SystemInternalProcedures.ConsistencyProcedure;
            }
        }

        public override bool Process(object state)
        {
            var deletionCandidates = new List<FileMetaData>();

            Logger.Instance.WriteLog(typeof(ConsistencyProcedure), LogLevel.DEBUG, "ConsistencyProcedure step 1 is start");
            foreach (var driverDetails in DriverInfoHelper.drivers())
            {
                var dirInDriver = $"{driverDetails.Ltr}\\SandBlastBackup";
                // A drive without the folder is skipped with a debug log, and only top-level files
                // of the folder are ever scanned.
                if (!Directory.Exists(dirInDriver))
                {
                    Logger.Instance.WriteLog(typeof(ConsistencyProcedure), LogLevel.DEBUG,
                        "ConsistencyProcedure ignore for driver '{0}', the directory '{1}' is not exist", driverDetails.Ltr, dirInDriver);
                }
                else
                {
                    // The cutoff is taken again for each drive. A file created 59 minutes ago is
                    // skipped, and one created 61 minutes ago becomes a candidate.
                    var candidateCutoffTime =
                        DateTime.Now.AddMinutes(-60);

                    var dirInfo = new DirectoryInfo(dirInDriver);

                    var files = dirInfo.EnumerateFiles("*", SearchOption.TopDirectoryOnly);
                    foreach (var file in files)
                    {
                        if (file.CreationTime >= candidateCutoffTime)
                            continue;

                        // Only the name and folder are kept, and the database match below uses the
                        // name alone.
                        var metaData = new FileMetaData() { name = file.Name, dir = dirInDriver };
                        deletionCandidates.Add(metaData);
                    }
                }
            }

            Logger.Instance.WriteLog(typeof(ConsistencyProcedure), LogLevel.DEBUG,
                "ConsistencyProcedure step 1 has finished (get candidates files for deletion from file system), total files found: {0}", deletionCandidates.Count);

            var notExist = new List<FileMetaData>();
            
            // With no candidates the database is not queried at all and nothing is deleted.
            if (deletionCandidates.Count > 0) 
            {
                IEnumerable<NameValueCollection> dbData = null;
                using (var sql = new BackupRestoreDataAccess())
                {
                    dbData = sql.Connection.ExecuteReader(DataAccessConstants.SQLCommands.GetBackupFilesNames, (object[])null);
                }
                // Matching is by file name only and ignores case. A file is therefore kept
                // whenever any database row carries the same name, whichever folder that row
                // refers to.
                var fromDbSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var row in dbData)
                {
                    fromDbSet.Add(row["FileName"]);
                }

                foreach (var candidate in deletionCandidates)
                {
                    if (!fromDbSet.Contains(candidate.name))
                    {
                        notExist.Add(candidate);
                    }
                }
            }

            Logger.Instance.WriteLog(typeof(ConsistencyProcedure), LogLevel.DEBUG,
                "ConsistencyProcedure step 2 has finished (check if file exist in db), total files not exist: {0}", notExist.Count);

            foreach (var fileMetaData in notExist)
            {
                Logger.Instance.WriteLog(typeof(ConsistencyProcedure), LogLevel.DEBUG,
                    "ConsistencyProcedure step 3 is in progress, delete file: '{0}'", fileMetaData.name);

                // A failed delete is logged and the loop goes on to the next file. Process still
                // returns true, so ProcessTask records Succeeded even when some deletions fail.
                try
                {
                    File.Delete(Path.Combine(fileMetaData.dir, fileMetaData.name));
                }
                catch
                {
                    Logger.Instance.WriteLog(typeof(ConsistencyProcedure), LogLevel.ERROR,
                        "ConsistencyProcedure step 3 is in progress, delete file: '{0}' is failed", fileMetaData.name);
                }
            }
            Logger.Instance.WriteLog(typeof(ConsistencyProcedure), LogLevel.DEBUG,
                "ConsistencyProcedure step 3 has finished (delete files from file system)");

            return true;
        }

        /// <summary>
        /// Total bytes the database says are stored, kept current by PurgeData as files are added
        /// and purged.
        /// </summary>
        private long SizeInDB
        {
            get
            {
                return PurgeData.Instance.FilesSize;
            }
        }

        /// <summary>
        /// Bytes found on disk by the last PrepareForProcess. It stays zero until then, which makes
        /// all three threshold checks false.
        /// </summary>
        private long ActualSize
        {
            get;
            set;
        }

        /// <summary>
        /// Adds up the length of every top-level file in the backup folder of each listed drive,
        /// with no age filter. Files under an hour old count here even though Process would not
        /// delete them.
        /// </summary>
        private long GetBackupActualSize()
        {
            long actualSize = 0;

            foreach (var driverDetails in DriverInfoHelper.drivers())
            {
                var dirInDriver = $"{driverDetails.Ltr}\\SandBlastBackup";

                if (!Directory.Exists(dirInDriver))
                    continue;

                var dirInfo = new DirectoryInfo(dirInDriver);
                var files = dirInfo.EnumerateFiles("*", SearchOption.TopDirectoryOnly);

                foreach (var file in files)
                {
                    actualSize += file.Length;
                }
            }

            return actualSize;
        }

        public override void PrepareForProcess()
        {
            ActualSize = GetBackupActualSize();
        }

        /// <summary>
        /// Needed as soon as disk holds more bytes than the database accounts for. With 100 MB
        /// recorded and 130 MB on disk this is true, Urgent (above 120 MB) is true, and Critical
        /// (above 150 MB) is false.
        /// </summary>
        public override bool IsProcedureNeeded
        {
            get
            {
                return ActualSize > SizeInDB;
            }
        }

        public override bool IsProcedureUrgent
        {
            get
            {
                return ActualSize > SizeInDB * 1.2;
            }
        }

        public override bool IsProcedureCritical
        {
            get
            {
                return ActualSize > SizeInDB * 1.5;
            }
        }

        class FileMetaData
        {
            public string name;
            public string dir;
        }
    }
}
