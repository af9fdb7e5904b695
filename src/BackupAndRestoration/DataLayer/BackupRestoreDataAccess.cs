/*
 * Opens the backup-and-restoration SQLite database through the SqliteAccess base, passing a
 * directory, the fixed file name, the schema and whether to keep an existing file. The
 * HandleExistingDB override reads the latest schema version and accepts the database only when it
 * is exactly "1.12". A null result, any other value or a query exception rejects it, and an
 * exception is also logged. The connection is disposed in every case, and a rejected file is then
 * deleted.
 */
using System;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers.Logging;
using EPNetUtils.Helper;

namespace BackupAndRestoration.DataLayer
{
    public class BackupRestoreDataAccess : SqliteAccess
    {
        public BackupRestoreDataAccess()
            : base(@"C:\ProgramData\WeldeVel\DBStore", "BackupRestoration.db", DataAccessConstants.SQLSchema.SQLBackupRestorationSchema, false)
        {

        }

        public BackupRestoreDataAccess(string dbDirPath, bool useExistingDb = false)
            : base(dbDirPath, "BackupRestoration.db", DataAccessConstants.SQLSchema.SQLBackupRestorationSchema, useExistingDb)
        {

        }

        protected override bool HandleExistingDB(string dbPath)
        {
            var isValid = true;
            try
            {
                var version = Connection.ExecuteScalar<object>(DataAccessConstants.SQLCommands.GetLatestSchemaVersion);
                // A null result or any version text other than exactly "1.12" marks the file
                // invalid, so the finally block deletes it.
                if (version == null ||
                    !version.ToString()
                        .Equals("1.12"))
                    isValid = false;
            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.Error, String.Format("Exception occurred during DB creation - ex={0}", ex.Message));
                isValid = false;

            }
            finally
            {
                // The connection is disposed before the delete so the database file is not held
                // open while TryDeleteFile runs.
                Connection.Dispose();
                if (!isValid)
                    FileHelper.TryDeleteFile(dbPath);
            }
            return isValid;
        }
    }
}
