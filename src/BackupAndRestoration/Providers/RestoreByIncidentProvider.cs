/*
 * Restores the files listed for an incident. Process loads a JSON restoration list for the
 * request's CorrelationId and works through it in chunks of 50. For each chunk it resolves every
 * listed file against the backup database and marks the closest backup version as recommended.
 * When restoring in place, it quarantines existing originals through the remediation service. It
 * then passes the results in chunks of 10 to a RecoveryProvider. Progress events from the recovery
 * provider are forwarded as this provider's update events, and the finish arguments carry every
 * entity along with a count of successful restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RemediationProxyLib;
using RemediationServiceContractLib;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Converters;
using BackupAndRestoration.DataLayer;
using static BackupAndRestoration.DataLayer.DataAccessConstants;
using BackupAndRestoration.Globals;
using static BackupAndRestoration.Globals.BackupEnumerations;
using static BackupAndRestoration.Globals.RestoreEnumerations;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Queues;
using BackupAndRestoration.Threading;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.Providers
{
    public class RestoreByIncidentProvider : BaseProvider
    {
        /// <summary>
        /// Chunk size used when handing entities to the recovery provider.
        /// </summary>
        private const int MAX_SEND_UPDATE_ITEMS = 10;
        public RestoreByIncidentProvider(IBaseRestoreRequest request) : base(request) { }

        /// <summary>
        /// When set, the remediation provider is asked to register a callback, and after the sync
        /// call each entity's remediation result is checked and its status updated.
        /// </summary>
        public bool RegisterQuarantineCallBack { get; set; }

        protected override FinishEventArgs Process()
        {
            JsonEntities<RestorationFilesEntity> files = new JsonEntities<RestorationFilesEntity> { ChunkSize = 50 };
            string msg;
            // A list that fails to load aborts the whole request with the loader's message.
            if (!files.LoadItems($"C:\\ProgramData\\WeldeVel\\DBStore\\Events\\{Request.CorrelationId}\\json\\AR\\RestorationList.js", out msg))
                throw new Exception(msg);

            Logger.Instance.WriteLog(GetType(), LogLevel.INFO, "Start Restore, num of entities from json [{0}] ", files.Count);


            var provider = new RecoveryProvider(Request);
            provider.AutoIncrementPathOnCustomLocation = true;
            provider.UpdateProcessEvent += provider_UpdateProcessEvent;

            var all = new EnumerateEntities<RestorationEntity> { ChunkSize = MAX_SEND_UPDATE_ITEMS };

            while (!files.IsEmpty)
            {
                var data = PrepareDataToRestore(files.IterateChunk());

                // Without RestoreAllVersions, only one recommended version per listed file
                // remains, plus the placeholder entries for files with no backup, which are always
                // recommended.
                if (!Request.RestoreAllVersions)//filter only the recommended files
                    data.RemoveAll(item => !item.IsRecommended);

                var itemsToQuarantine = data.Where(item => item.IsRecommended && item.RemediationStatus == RestoreEnumerations.RemediationStatus.NeedQuarantine).ToList();
                if (itemsToQuarantine != null && itemsToQuarantine.Count > 0)
                {
                    // Allows 500 ms per file, capped at 10 seconds: 4 files wait 2000 ms, and 30
                    // files wait 10000 ms rather than 15000 ms.
                    var waitTimeTotal = Math.Min(itemsToQuarantine.Count * 500, 10000);
                    Logger.Instance.WriteLog(GetType(), LogLevel.INFO, "Call to Remediation for [{0}] files, wait [{1}]ms", itemsToQuarantine.Count, waitTimeTotal);
                    using (var remediationSyncP = new RemediateSyncProvider(Request.CorrelationId, RegisterQuarantineCallBack))
                    {
                        var syncQuarantineSuccess = remediationSyncP.RemediateFiles(itemsToQuarantine.Select(e => e.OriginalPath), RemediationType.Quarantine, waitTimeTotal);

                        // Per-entity results are checked only when the callback is registered and
                        // the sync call succeeded.
                        if (RegisterQuarantineCallBack && syncQuarantineSuccess)
                        {
                            foreach (var item in data)
                            {
                                RequestInfo remediateInfo;
                                remediationSyncP.RemediationInfo.TryGetValue(item.OriginalPath, out remediateInfo);
                                // A reported status other than Finished marks the entity
                                // QuarantineFailed; no report at all for an entity that still
                                // needs quarantine marks it QuarantineInProgress.
                                if (remediateInfo != null && remediateInfo.Status != RequestStatus.Finished)
                                {
                                    Logger.Instance.WriteLog(GetType(), LogLevel.INFO, "Remediation file [{0}] not finish, Status=[{1}] Description=[{2}]", item.OriginalPath, remediateInfo.Status, remediateInfo.ErrorMessage);
                                    item.RemediationStatus = RemediationStatus.QuarantineFailed;
                                }
                                else if (remediateInfo == null && item.RemediationStatus == RemediationStatus.NeedQuarantine)
                                {
                                    Logger.Instance.WriteLog(GetType(), LogLevel.INFO, "Remediation file [{0}] not finish", item.OriginalPath);
                                    item.RemediationStatus = RemediationStatus.QuarantineInProgress;
                                }
                            }
                        }
                    }

                }

                //recovery
                all.Items.AddRange(data);
                // Hands the entities on in chunks of MAX_SEND_UPDATE_ITEMS; all.Items also feeds
                // the finish arguments after the outer loop.
                while (!all.IsEmpty)
                {
                    var dataToProcess = all.IterateChunk();
                    Logger.Instance.WriteLog(GetType(), LogLevel.INFO, "Call to RecoveryAndUpdateEntities for [{0}] items ", dataToProcess.Count);
                    provider.RecoveryAndUpdateEntities(dataToProcess);
                }
            }


            FinishEventArgs args = new FinishEventArgs
            {
                Data = all.Items,
                ItemsToProcess = all.Items.Count
            };

            // ItemsProcessed counts only Success restores, while ItemsToProcess counts every
            // entity, including non-recommended versions when all versions were requested.
            args.ItemsProcessed = all.Items.Where(item => item.RestoreStatus == RestoreEnumerations.RestoreItemStatus.Success).Count();
            // IsSuccess is set regardless of individual item results, which show only in the
            // counts and in each item's status.
            args.IsSuccess = true;
            return args;
        }

        private void provider_UpdateProcessEvent(IRestoreProvider sender, FinishEventArgs eventArgs)
        {
            // Only updates that carry a List<RestorationEntity> are forwarded; anything else is
            // dropped.
            if (eventArgs.Data == null || !(eventArgs.Data is List<RestorationEntity>))
                return;

            Logger.Instance.WriteLog(typeof(IRestoreProvider), LogLevel.INFO, $"recovery_UpdateProcessEvent raise event for {(eventArgs.Data as List<RestorationEntity>).Count} items");
            OnUpdate(eventArgs);
        }

        /// <summary>
        /// Builds restoration entities for one chunk of the list. For each listed path it queries
        /// the backup versions that match its time, name and directory. If any exist, all of them
        /// are returned, with the one nearest in time marked recommended. Otherwise a recommended
        /// placeholder with OperationRID "-1" and no backup path stands for the file.
        /// </summary>
        private List<RestorationEntity> PrepareDataToRestore(List<RestorationFilesEntity> list)
        {
            List<RestorationEntity> result = new List<RestorationEntity>(list.Count);

            using (var db = new BackupRestoreDataAccess())
            {

                var fixerUnc = new FixRestorationFilesPath(RestorationFilesPathsFix.UNCPath, db);

                foreach (var mdItem in list)
                {
                    //fix path in case the user running path start with network path "\\" or with the path name
                    //when RestorationFilesPathsFix.UNCPath called the user path need to fix to the network path stored in the db - UNC path
                    string fixedPath = null;
                    bool isPathFix = false;
                    string pathBeforeFix = null;
                    // When the UNC fixer rewrites the path, the entity keeps the user-mode path in
                    // PathBeforeFixInUserMode, and the rewritten path is used for the query.
                    if (fixerUnc.Fix(mdItem.path, out fixedPath))
                    {
                        isPathFix = true;
                        pathBeforeFix = mdItem.path;
                        mdItem.path = fixedPath;
                    }

                    string origFileName = System.IO.Path.GetFileName(mdItem.path);
                    string origFilePath = PathHelper.GetDirectoryName(mdItem.path);


                    Logger.Instance.WriteLog(GetType(), LogLevel.DEBUG, "Query GetFilesToRestoreByTime = " + DataAccessConstants.SQLCommands.GetFilesToRestoreByTime, mdItem.time, origFileName, origFilePath);
                    var restoreEntities = new List<RestorationEntity>();

                    // Row values are read as strings. BackupTime is parsed as a long, and
                    // BackupReason is parsed by name or number into CpbBackupReason, so a
                    // malformed value throws out of Process.
                    foreach (var row in db.Connection.ExecuteReader(DataAccessConstants.SQLCommands.GetFilesToRestoreByTime, mdItem.time, origFileName, origFilePath))
                    {
                        restoreEntities.Add(new RestorationEntity
                        {
                            BackupPath = System.IO.Path.Combine(row["Bck_FilePath"], row["Bck_FileName"]),
                            BackupTime = long.Parse(row["BackupTime"]),
                            OperationRID = row["RID"],
                            OriginalPath = System.IO.Path.Combine(row["Org_FilePath"], row["Org_FileName"]),
                            IsPathFixByUserMode = isPathFix,
                            PathBeforeFixInUserMode = isPathFix ? pathBeforeFix : "",
                            BackupReason = (CpbBackupReason)Enum.Parse(typeof(CpbBackupReason), row["BackupReason"]),
                            AlternatePath = row["Org_AlternatePath"]
                        });
                    }


                    if (restoreEntities.Count > 0)
                    {
                        //check which version to use base on the time  difference 
                        long min = long.MaxValue;
                        int minIndex = 0;

                        for (int i = 0; i < restoreEntities.Count; i++)
                        {
                            // Example: a listed time of 1000 with versions at 700, 1100 and 1500
                            // gives differences of 300, 100 and 500, so the 1100 version is
                            // recommended. On a tie the earlier row wins, because only a strictly
                            // smaller difference replaces the minimum.
                            var curr = Math.Abs(mdItem.time - restoreEntities[i].BackupTime);
                            if (curr < min)
                            {
                                min = curr;
                                minIndex = i;
                            }
                        }

                        restoreEntities[minIndex].IsRecommended = true;
                        result.AddRange(restoreEntities);
                    }
                    else//not in the files table, not in the backup table - it can be compy file or new file 
                    {
                        result.Add(new RestorationEntity
                        {
                            BackupPath = string.Empty,
                            BackupTime = 0,
                            OperationRID = "-1",
                            OriginalPath = mdItem.path,
                            IsRecommended = true
                        });
                    }
                }
            }


            var count = result.Count(item => item.IsRecommended);
            Logger.Instance.WriteLog(GetType(), LogLevel.DEBUG, "Total Recomended items is {0}", count);
            Logger.Instance.WriteLog(GetType(), LogLevel.DEBUG, "Total Not Recomended items is {0}", result.Count - count);

            // Every entity whose original path exists on disk is marked NeedQuarantine, whether
            // recommended or not, but Process sends only the recommended ones to remediation.
            if (Request.RestoreLocation == RestoreEnumerations.RestoreLocation.Original)
            {
                //when override the current file, need to remediate the file first
                foreach (var item in result)
                    if (System.IO.File.Exists(item.OriginalPath))
                        item.RemediationStatus = RestoreEnumerations.RemediationStatus.NeedQuarantine;
            }

            return result;
        }
    }
}
