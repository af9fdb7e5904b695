/*
 * Process-wide running total of stored file bytes, seeded once from the database and then adjusted
 * in place. Instance builds the single object lazily under a lock with a second null check, so
 * concurrent first calls create only one object, and Init's query runs only then.
 * UpdateTotalFilesSize adds a signed delta atomically; the delta is negative when files are
 * purged.
 */
using System;
using System.Threading;
using BackupAndRestoration.DataLayer;
using static BackupAndRestoration.DataLayer.DataAccessConstants;

namespace BackupAndRestoration.SystemInternalProcedures
{
    public class PurgeData
    {
        private static volatile PurgeData _self;
        private static object _sync = new object();
        private long _filesSize;

        private PurgeData()
        {
            Init();
        }

        private void Init()
        {
            using (var sql = new BackupRestoreDataAccess())
            {
                _filesSize = sql.Connection.ExecuteScalar<Int64>(DataAccessConstants.SQLCommands.GetCurrentTotalFileSize);
            }
        }

        public static PurgeData Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new PurgeData();
                        }
                    }
                }
                return _self;
            }
        }
        public long FilesSize
        {
            get
            {
                return _filesSize;
            }
        }

        public void UpdateTotalFilesSize(long fileSize)
        {
            Interlocked.Add(ref _filesSize, fileSize);
        }
    }
}
