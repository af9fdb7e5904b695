/*
 * Restores the files one process backed up, with the process named by a correlation id of the form
 * processId_creationTime. Process reads that process's backed-up files from the database and
 * expands each into every stored backup of the same file, marking the one closest in time as
 * recommended. It then drops non-recommended versions unless all versions were requested and hands
 * the list to RecoveryProvider. The returned args count the items attempted and those whose
 * restore status is Success.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using BackupAndRestoration.DataLayer;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Extensions;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Helpers.Logging;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.Providers
{
    using BackupAndRestoration.Interfaces;

    using EPNetUtils.Helper;

    public class RestoreByAPIDProvider : BaseProvider
    {
        public RestoreByAPIDProvider(IBaseRestoreRequest request) : base(request)
        {
        }

        protected override FinishEventArgs Process()
        {
            
            RecoveryProvider recoveryProvider = new RecoveryProvider(this.Request);
            recoveryProvider.AutoIncrementPathOnCustomLocation = true;

            List<RestorationFilesEntity> managedFiles = this.GetDataToRestore(this.Request.CorrelationId);

            var data = this.PrepareDataToRestore(managedFiles);

            if (!Request.RestoreAllVersions)
            {
                // Each file still keeps one item, because every group has exactly one recommended
                // entry and a file with no stored backup gets a recommended placeholder.
                data.RemoveAll(item => !item.IsRecommended);
            }

            recoveryProvider.RecoveryAndUpdateEntities(data);

            FinishEventArgs args = new FinishEventArgs();
            args.Data = data;
            args.ItemsToProcess = data.Count;
            args.ItemsProcessed = data.Where(item => item.RestoreStatus == RestoreEnumerations.RestoreItemStatus.Success).Count();
            // IsSuccess is true whenever this point is reached; per-item outcomes are in
            // ItemsProcessed and each item's RestoreStatus.
            args.IsSuccess = true;

            return args;
        }

        /// <summary>
        /// The id must contain an underscore: the text before the first one is the process id and
        /// the next part the creation time, e.g. "1234_5678" gives process 1234 and creation time
        /// 5678; with no underscore, parts[1] throws IndexOutOfRangeException.
        /// </summary>
        private List<RestorationFilesEntity> GetDataToRestore(string apid)
        {
            string[] parts = apid.Split('_');

            string processId = parts[0];
            string processCreationTime = parts[1];

            List<RestorationFilesEntity> data = new List<RestorationFilesEntity>();

            using (var da = new BackupRestoreDataAccess())
            {
                // The arguments go creation time first, then process id; keep this order in step
                // with the query.
                foreach (NameValueCollection obj in da.Connection.ExecuteReader(
                    DataLayer.DataAccessConstants.SQLCommands.GetBackedupFilesPerProcess, 
                    new object[]
                    {
                        processCreationTime,
                        processId
                    }))
                {
                    // BackupTime must be a valid long, or long.Parse throws and the whole read
                    // fails.
                    data.Add(new RestorationFilesEntity()
                    {
                        path = Path.Combine(
                            obj["Path"],
                            obj["Name"]),
                        time = long.Parse(obj["BackupTime"])
                    });
                }
            }

            return data;
        }

        /// <summary>
        /// Entities in the input list are changed in place when their path is fixed.
        /// </summary>
        private List<RestorationEntity> PrepareDataToRestore(List<RestorationFilesEntity> list)
        {
            List<RestorationEntity> data = new List<RestorationEntity>(list.Count);

            using (var da = new BackupRestoreDataAccess())
            {
                // fix the paths to LOCAL UserMode path (like C:\Users\...)
                var fixHelper = new FixRestorationFilesPath(RestoreEnumerations.RestorationFilesPathsFix.UNCPath, da);

                foreach (var entity in list)
                {
                    string fixPath = null;
                    bool isPathFixByUserMode = false;
                    string pathBeforeFixInUserMode = null;

                    // When the helper rewrites a path, the earlier path is kept so each resulting
                    // item records both the fixed path and the path before the fix.
                    if (fixHelper.Fix(entity.path, out fixPath))
                    {
                        isPathFixByUserMode = true;
                        pathBeforeFixInUserMode = entity.path;
                        entity.path = fixPath;
                    }

                    // The lookup uses the fixed path, split into file name and directory.
                    string fileName = Path.GetFileName(entity.path);
                    string filePath = PathHelper.GetDirectoryName(entity.path);

                    Logger.Instance.WriteLog(this.GetType(), LogLevel.DO_DEBUG,
                        "Query GetFilesToRestoreByTime = " + DataAccessConstants.SQLCommands.GetFilesToRestoreByTime,
                        entity.time, fileName, filePath);


                    // Collects every stored backup of this file matched by time, name and
                    // directory; an unparsable BackupTime or BackupReason throws and stops the
                    // whole preparation.
                    List<RestorationEntity> newEntities = new List<RestorationEntity>();

                    foreach (NameValueCollection res in da.Connection.ExecuteReader(
                        DataAccessConstants.SQLCommands.GetFilesToRestoreByTime,
                        new object[]
                        {
                            entity.time,
                            fileName,
                            filePath
                        }))
                    {
                        newEntities.Add(new RestorationEntity()
                        {
                            BackupPath = Path.Combine(
                                res["Bck_FilePath"],
                                res["Bck_FileName"]),
                            BackupTime = long.Parse(res["BackupTime"]),
                            OperationRID = res["RID"],
                            OriginalPath = Path.Combine(
                                res["Org_FilePath"],
                                res["Org_FileName"]),
                            IsPathFixByUserMode = isPathFixByUserMode,
                            PathBeforeFixInUserMode = isPathFixByUserMode ? pathBeforeFixInUserMode : "",
                            BackupReason = (BackupEnumerations.CpbBackupReason) Enum.Parse(typeof (BackupEnumerations.CpbBackupReason), res["BackupReason"])
                            ,
                            AlternatePath = res["Org_AlternatePath"]
                        });
                    }

                    if (newEntities.Count > 0)
                    {
                        // find the closest backup
                        long time = long.MaxValue;
                        int index = 0;

                        // Strict less-than keeps the first of equally close backups; e.g. file
                        // time 100 with backups at 90, 110 and 104 gives differences 10, 10 and 4,
                        // so the third is recommended.
                        for (int i = 0; i < newEntities.Count; i++)
                        {
                            var diff = Math.Abs(entity.time - newEntities[i].BackupTime);
                            if (diff < time)
                            {
                                time = diff;
                                index = i;
                            }
                        }

                        newEntities[index].IsRecommended = true;

                        data.AddRange(newEntities);
                    }
                    else
                    {
                        // With no stored backup, a placeholder with RID -1 and no backup path is
                        // still marked recommended, so it survives the filter in Process.
                        data.Add(new RestorationEntity()
                        {
                            BackupPath = string.Empty,
                            BackupTime = 0,
                            OperationRID = "-1",
                            OriginalPath = entity.path,
                            IsRecommended = true,
                        });
                    }
                }
            }

            int recommendedCount = data.Count(item => item.IsRecommended);
            Logger.Instance.WriteLog(this.GetType(), LogLevel.DO_DEBUG, "Total Recomended items is {0}", recommendedCount);
            Logger.Instance.WriteLog(this.GetType(), LogLevel.DO_DEBUG, "Total Not Recomended items is {0}", data.Count - recommendedCount);

            // Runs over every item, including versions that Process later drops when not all
            // versions are restored.
            if (Request.RestoreLocation == RestoreEnumerations.RestoreLocation.Original)
            {
                foreach (var item in data)
                {
                    // check the original path, if it is exist then it is need to quarantine it.
                    if (System.IO.File.Exists(item.OriginalPath))
                    {
                        item.RemediationStatus = RestoreEnumerations.RemediationStatus.NeedQuarantine;
                    }
                }
            }

            return data;
        }
    }
}
