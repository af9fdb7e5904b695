/*
 * Writes queued backup entities to the database in batches. The inherited routine calls Flush once
 * the storage queue reaches the buffer size, and the system flush event can call it too. Flush
 * drains the whole queue inside one transaction, so the entities it dequeued are either committed
 * together or put back on the queue together. During a flush, QueueState marks the storage queue
 * as flushing, which holds back the raw data listener from adding entities. For each entity, its
 * directories, file names and process are looked up, and created if missing, before its operation
 * row is inserted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BackupAndRestoration.DataLayer;
using static BackupAndRestoration.DataLayer.DataAccessConstants;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Helpers.Logging;
using BackupAndRestoration.Queues;
using BackupAndRestoration.SystemInternalProcedures;
using BackupAndRestoration.Threading;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.Listeners
{
    public class StorageQueueListener : BaseBufferQueueListener<BackupEntity>
    {
        /// <summary>
        /// Serialises flushes, because Flush can be entered from the listener thread and from the
        /// system flush event at the same time.
        /// </summary>
        private object _syncFlush = new object();

        public StorageQueueListener(int bufferSize)
            : base(bufferSize)
        {
        }

        public override bool WaitOne
        {
            get { return SignalEvents.SignalStorageQueue.WaitOne(); }
        }

        public override Interfaces.IQueue<BackupEntity> Queue
        {
            get { return StorageQueue.Instance; }
        }

        public override void Flush()
        {
            int queueItems = 0;
            // Collects every entity written in the current transaction, so that a rollback can
            // requeue exactly those entities.
            var storedItems = new List<BackupEntity>();
            lock (_syncFlush)
            {
                using (var db = new BackupRestoreDataAccess())
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    try
                    {
                        // Started before the transaction and ended in the finally block, so the
                        // flushing mark is cleared whether the batch commits or rolls back.
                        QueueState.FlushStorageQueueStart();
                        db.Connection.BeginTransaction();

                        queueItems = ProcessQueue(db, storedItems);
                        db.Connection.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.ErrorFormat(GetType(), "StorageQueueListener transaction is failed, [{0}] rolled back items are queued again.", storedItems.Count, ex);
                        db.Connection.RollbackTransaction();
                        // Subtracts each requeued entity's size from the running total kept by
                        // PurgeData and puts the entity back on the queue, where the next flush
                        // retries it.
                        foreach (var backupEntity in storedItems)
                        {
                            PurgeData.Instance.UpdateTotalFilesSize(-backupEntity.FileSize);
                            Queue.Enqueue(backupEntity);
                        }
                    }
                    finally
                    {
                        QueueState.FlushStorageQueueEnd();
                    }

                    sw.Stop();
                    Logger.Instance.WriteLog(GetType(), LogLevel.INFO, "StorageQueueListener is finish transaction, time taken [{0}]ms for [{1}] items", sw.Elapsed.TotalMilliseconds, queueItems);
                }
            }
        }

        /// <summary>
        /// Dequeues until the queue is empty, writes each entity and returns how many were written.
        /// A lookup result of 0 is treated as no row and is followed by an insert whose scalar
        /// result is used as the new ID.
        /// </summary>
        private int ProcessQueue(SqliteAccess db, List<BackupEntity> storedItems)
        {
            int count = 0;
            while (!Queue.IsEmpty)
            {
                BackupEntity backupEntity;
                if (!Queue.TryDequeue(out backupEntity))
                    continue;

                // Example: if an entity's original directory is new, SelectDirectoryRecord yields
                // 0. InsertDirectoryRecord then stores the directory with its alternate path, and
                // its result becomes originalFileDirID for the file lookup below.
                int originalFileDirID = db.Connection.ExecuteScalar<int>(DataAccessConstants.SQLCommands.SelectDirectoryRecord, backupEntity.OriginalPath);
                if (originalFileDirID == 0)
                    originalFileDirID = db.Connection.ExecuteScalar<int>(DataAccessConstants.SQLCommands.InsertDirectoryRecord, backupEntity.OriginalPath, backupEntity.AlternatePath);

                int originalFileID = db.Connection.ExecuteScalar<int>(DataAccessConstants.SQLCommands.SelectFileRecord, backupEntity.OriginalFileName, originalFileDirID);
                if (originalFileID == 0)
                    originalFileID = db.Connection.ExecuteScalar<int>(DataAccessConstants.SQLCommands.InsertFileRecord, backupEntity.OriginalFileName, originalFileDirID);

                int backupFileDirID = db.Connection.ExecuteScalar<int>(DataAccessConstants.SQLCommands.SelectDirectoryRecord, backupEntity.BackupPath);
                if (backupFileDirID == 0)
                    backupFileDirID = db.Connection.ExecuteScalar<int>(DataAccessConstants.SQLCommands.InsertDirectoryRecord, backupEntity.BackupPath, "");

                // The backup file name is inserted without a prior lookup, unlike the other
                // records.
                int backupFileNameID = db.Connection.ExecuteScalar<int>(DataAccessConstants.SQLCommands.InsertFileRecord, backupEntity.BackupFileName, backupFileDirID);

                int backupProcessID = db.Connection.ExecuteScalar<int>(DataAccessConstants.SQLCommands.SelectProcessRecord, backupEntity.ProcessID, backupEntity.ProcessPath, backupEntity.ProcessCreationTimeStamp);
                if (backupProcessID == 0)
                    backupProcessID = db.Connection.ExecuteScalar<int>(DataAccessConstants.SQLCommands.InsertProcessRecord, backupEntity.ProcessID, backupEntity.ProcessPath, backupEntity.ProcessCreationTimeStamp);

                int rowchanged = db.Connection.Execute(DataAccessConstants.SQLCommands.InsertOperationsRecord, originalFileID, backupEntity.BackupTimeStamp, backupFileNameID, (int)backupEntity.BackupReason, backupProcessID, backupEntity.FileSize);
                // The file size is added to PurgeData's total only when exactly one operation row
                // was inserted.
                if (rowchanged == 1)
                    PurgeData.Instance.UpdateTotalFilesSize(backupEntity.FileSize);

                TelemetryData.IncrementDBInsertions();
                if (!string.IsNullOrEmpty(backupEntity.AlternatePath))
                    TelemetryData.IncrementNetworkDBInsertions();

                // Recorded so that Flush can requeue this entity if the transaction rolls back.
                storedItems.Add(backupEntity);
                count++;
            }

            return count;
        }

        public override void Dispose()
        {
        }
    }
}
