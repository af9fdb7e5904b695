/*
 * Defines the SQLite schema script and the formatted SQL text for backup records, plus a base
 * class that creates a database file from a schema or hands an existing file to a subclass, and
 * can copy buffered rows into a newly created database. SqliteAccess builds its connection string
 * through ConnectionStringHelper and stores it in a static field shared by all instances.
 * CreateOrMigrateDb then chooses between CreateDB and the abstract HandleExistingDB. CreateDB runs
 * the schema and then DataMigration.MigrateData, which only inserts rows that LoadData buffered
 * earlier, so LoadData has to run before the new database is created.
 */
namespace BackupAndRestoration.DataLayer
{
    using BackupAndRestoration.Helpers.Logging;
    using EPNetUtils.Helper;
    using System;
    using System.Data;
    using System.Linq;
    using System.IO;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    // COMMANDS : Text needn't be same on all databases.
    // SCHEMA : Text is specific for each database.
    public class DataAccessConstants
    {
        /// <summary>
        /// Because the field is static readonly, the script is built once, when this class is first
        /// initialized. Its CreationDate, taken from DateTime.Now, stays fixed for the rest of the
        /// process.
        /// </summary>
        internal static class SQLSchema
        {
            /// <summary>
            /// Directory holds paths, File holds names that point to a Directory RID, and each
            /// Operations row links an original File, a backup File, an optional Process and a
            /// reason. The views flatten these joins under Org_ and Bck_ column prefixes, and
            /// ViewOriginalAndBackupFiles pairs them on BackupPathRID. LK_BackupReason rows use
            /// each enum's int value as RID, and procedure rows start with time 0, Success status
            /// and the enum member name as description.
            /// </summary>
            public static readonly string SQLBackupRestorationSchema = 
                "CREATE TABLE Directory("+
                " RID INTEGER PRIMARY KEY NOT NULL, "+
                "Path TEXT NOT NULL,"+
                "AlternatePath TEXT NULL); "+

                "CREATE TABLE File("+
                " RID INTEGER PRIMARY KEY NOT NULL, "+
                " Name TEXT NOT NULL,"+
                " DirRID INTEGER NOT NULL,"+
                "FOREIGN KEY (DirRID) REFERENCES Directory(RID)); " +

                "CREATE TABLE Process(" +
                " RID INTEGER PRIMARY KEY NOT NULL, " +
                "ProcessID TEXT NOT NULL, " +
                "ProcessPath TEXT, " +
                "ProcessCreationTimeStamp INTEGER ); " +

                "CREATE TABLE LK_BackupReason(" +
                " RID INTEGER PRIMARY KEY NOT NULL, " +
                "Name        TEXT NOT NULL," +
                "Description TEXT ); " +

                "CREATE TABLE Operations(" + 
                "RID INTEGER PRIMARY KEY NOT NULL, " +
                "OriginalPathRID INTEGER NOT NULL, " +
                " BackupTime INTEGER NOT NULL, " +
                " BackupPathRID INTEGER NOT NULL, " +
                " BackupReason INTEGER, " +
                "ProcessRID INTEGER, "+
                "FileSize INTEGER, "+
                "FOREIGN KEY (OriginalPathRID) REFERENCES File(RID)," +
                "FOREIGN KEY (BackupPathRID) REFERENCES File(RID)," +
                "FOREIGN KEY (ProcessRID) REFERENCES Process(RID)"+
                "FOREIGN KEY (BackupReason) REFERENCES LK_BackupReason(RID)); " +

                "CREATE TABLE SystemInternalProcedures(" +
                " RID INTEGER PRIMARY KEY NOT NULL, " +
                "ProcedureID INTEGER NOT NULL, " +
                "ProcedureDesc TEXT NOT NULL, " +
                "ProcedureLastTimeActivated INTEGER, " +
                "LastActivatedStatus INTEGER ); " +

                "CREATE TABLE SchemaVersion(" +
                " RID INTEGER PRIMARY KEY NOT NULL, " +
                "Major        INTEGER NOT NULL, " +
                "Minor        INTEGER NOT NULL, " +
                "CreationDate INTEGER NOT NULL ); " +

                "CREATE TABLE Temp("+
                    " OrgFile INTEGER NOT NULL, " +
                    "BackupFile INTEGER NOT NULL," +
                    "Process INTEGER NOT NULL); " +

                "CREATE VIEW ViewAllOriginalFiles AS " +
                    "select o.RID, o.BackupPathRID, o.OriginalPathRID, o.FileSize, d.Path as 'Org_FilePath', " +
                    "d.AlternatePath as 'Org_AlternatePath', f.Name as 'Org_FileName', f.RID as 'Org_File_RID', " +
                    "d.RID as 'Org_Directory_RID', p.RID as 'Org_Process_RID', o.RID as 'Org_Operations_RID'" +
                    "from Operations o " +
                        "inner join File f on o.OriginalPathRID = f.RID " + 
                        " inner join Directory d on  f.DirRID = d.RID " +
                        "left join Process p on o.ProcessRID = p.RID;" +

                "CREATE VIEW ViewAllBackupFiles AS " +
                    "select o.RID, o.BackupPathRID, o.BackupTime, o.FileSize, " +
                    "l.Name as 'BackupReason', d.Path as 'Bck_FilePath', f.Name as 'Bck_FileName', " +
                    "f.RID as 'Bck_File_RID', d.RID as 'Bck_Directory_RID', " +
                    "p.RID as 'Bck_Process_RID', p.ProcessPath as 'Bck_Process_Path', o.RID as 'Bck_Operations_RID'" +
                    "from Operations o " +
                        "inner join File f on o.BackupPathRID = f.RID " +
                        "inner join Directory d on  f.DirRID = d.RID " +
                        "left join Process p on o.ProcessRID = p.RID " +
                        "left join LK_BackupReason l on o.BackupReason = l.RID;" +

                "CREATE VIEW ViewOriginalAndBackupFiles AS " +
                "select o.*, b.* FROM ViewAllOriginalFiles o " +
                "inner join (select * FROM ViewAllBackupFiles) as b on o.BackupPathRID = b.BackupPathRId;" +

                        "INSERT INTO SchemaVersion (Major, Minor, CreationDate) VALUES (" + SQLite.DB_SCHEMA_MAJOR_VERSION + "," + SQLite.DB_SCHEMA_MINOR_VERSION + ", " +
                                                Helpers.EpochConverter.ConvertDateTimeToLong(DateTime.Now) + ");" +

                        // SystemInternalProcedure default data 
                        "INSERT INTO SystemInternalProcedures (ProcedureID, ProcedureDesc, ProcedureLastTimeActivated, LastActivatedStatus) " +
                        "VALUES (" + (int)SystemInternalProcedures.MaintenanceEnumerations.SystemInternalProcedures.ConsistencyProcedure +
                                ", \"" + SystemInternalProcedures.MaintenanceEnumerations.SystemInternalProcedures.ConsistencyProcedure +
                                "\", " + 0 + ", " + (int)SystemInternalProcedures.MaintenanceEnumerations.SystemInternalProcedureStatus.Success + ");" +

                        "INSERT INTO SystemInternalProcedures (ProcedureID, ProcedureDesc, ProcedureLastTimeActivated, LastActivatedStatus) " +
                        "VALUES (" + (int)SystemInternalProcedures.MaintenanceEnumerations.SystemInternalProcedures.PurgeProcedure +
                                ", \"" + SystemInternalProcedures.MaintenanceEnumerations.SystemInternalProcedures.PurgeProcedure +
                                "\", " + 0 + ", " + (int)SystemInternalProcedures.MaintenanceEnumerations.SystemInternalProcedureStatus.Success + ");" +

                        "INSERT INTO SystemInternalProcedures (ProcedureID, ProcedureDesc, ProcedureLastTimeActivated, LastActivatedStatus) " +
                        "VALUES (" + (int)SystemInternalProcedures.MaintenanceEnumerations.SystemInternalProcedures.TelemetryProcedure +
                                ", \"" + SystemInternalProcedures.MaintenanceEnumerations.SystemInternalProcedures.TelemetryProcedure +
                                "\", " + 0 + ", " + (int)SystemInternalProcedures.MaintenanceEnumerations.SystemInternalProcedureStatus.Success + ");" +

                        // LK_BackupReason  
                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonCreateOverwrite + ", \"BackupReasonCreateOverwrite\", \"Create operation which overwrites current file\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonWrite + ", \"BackupReasonWrite\", \"Write operation\");" +

                         "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonWriteMapping + ", \"BackupReasonWriteMapping\", \"creates a mapping with a write permission\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonRenameSource + ", \"BackupReasonRenameSource\", \"rename of a monitored source file\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonRenameDestination + ", \"BackupReasonRenameDestination\", \"replacing a target monitored file\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonDelete + ", \"BackupReasonDelete\", \"file being deleted\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonDelete1 + ", \"BackupReasonDelete1\", \"file being deleted, backup is done by file move\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonTruncate + ", \"BackupReasonTruncate\", \"end of file truncating the file\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonSkipDueSizeLimitation + ", \"BackupReasonSkipDueSizeLimitation\", \"backup not done due to file size\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonSkipDueExemptProcess + ", \"BackupReasonSkipDueExemptProcess\", \"backup not done due to process is exempted\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonSkipDueInternalError + ", \"BackupReasonSkipDueInternalError\", \"backup not done due to internal error\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonMax + ", \"BackupReasonMax\", \"\");" +

                        "INSERT INTO LK_BackupReason (RID,Name,Description) " +
                        "VALUES (" + (int)Globals.BackupEnumerations.CpbBackupReason.BackupReasonInvalid + ", \"BackupReasonInvalid\", \"\");" +

                        // index creation on File & Directory for optimization
                        "CREATE INDEX IF NOT EXISTS Ind_FileName On File(Name);"+
                        "CREATE INDEX IF NOT EXISTS Ind_DirPath On Directory(Path);"+
                        "CREATE INDEX IF NOT EXISTS Ind_Process On Process(RID,ProcessPath,ProcessCreationTimeStamp);";
        }

        /// <summary>
        /// Each {n} placeholder takes a value written straight into the SQL text. Most sit inside
        /// double quotes, while a few are bare and therefore need numeric values.
        /// </summary>
        public static class SQLCommands
        {
            #region insert into directory,file ,process and operations rows
            /// <summary>
            /// Insert commands end with select last_insert_rowid(), so running one as a scalar
            /// returns the new RID. The paired Select looks up an existing row by the same key
            /// values.
            /// </summary>
            public static readonly string InsertDirectoryRecord = "INSERT INTO Directory (Path,AlternatePath) VALUES (\"{0}\", \"{1}\");select last_insert_rowid();";
            public static readonly string SelectDirectoryRecord = "SELECT RID FROM Directory WHERE Path =\"{0}\"";

            public static readonly string InsertFileRecord = "INSERT INTO File (Name, DirRID) VALUES (\"{0}\", \"{1}\");select last_insert_rowid();";
            public static readonly string SelectFileRecord = "SELECT RID FROM File WHERE Name=\"{0}\" AND DirRID= \"{1}\"";

            public static readonly string InsertProcessRecord = "INSERT INTO Process (ProcessID, ProcessPath, ProcessCreationTimeStamp) VALUES (\"{0}\", \"{1}\", \"{2}\");select last_insert_rowid();";
            /// <summary>
            /// A process row matches only when ID, path and creation timestamp are all equal, so
            /// the same ID with a different creation time counts as a separate process.
            /// </summary>
            public static readonly string SelectProcessRecord = "SELECT RID FROM Process WHERE ProcessID=\"{0}\" AND ProcessPath= \"{1}\" AND ProcessCreationTimeStamp= \"{2}\"";


            /// <summary>
            /// Unlike the other inserts, this one returns no rowid. The six values, in order, are
            /// original file RID, backup time, backup file RID, reason, process RID and size.
            /// </summary>
            public static readonly string InsertOperationsRecord = "INSERT INTO Operations (OriginalPathRID, BackupTime, BackupPathRID, BackupReason, ProcessRID, FileSize) VALUES (\"{0}\", \"{1}\", \"{2}\", \"{3}\", \"{4}\", \"{5}\");";
            #endregion
            /// <summary>
            /// {0} is the activation time, {1} the status value and {2} the ProcedureID. All three
            /// are unquoted, so each must be a number.
            /// </summary>
            public static readonly string UpdateSystemInternalProcedures = "UPDATE SystemInternalProcedures SET ProcedureLastTimeActivated = {0}, LastActivatedStatus={1} WHERE ProcedureID = {2};";

            #region get operations
            /// <summary>
            /// {0} is a comma-separated list such as "3,7,9" placed inside IN (...). The two
            /// queries that follow match the same list against OriginalPathRID and BackupPathRID
            /// instead.
            /// </summary>
            public static readonly string GetOperationsByRIDs = "SELECT * FROM Operations Where RID IN ({0});";
            public static readonly string GetOriginalFilesDataByRIDs = "SELECT * FROM ViewAllOriginalFiles Where OriginalPathRID IN ({0});";
            public static readonly string GetBackupFilesDataByRIDs = "SELECT * FROM ViewAllBackupFiles Where BackupPathRID IN ({0});";
            /// <summary>
            /// SQL SUM yields NULL, not 0, when Operations has no rows.
            /// </summary>
            public static readonly string GetCurrentTotalFileSize = "select SUM(FileSize) from Operations;";
            public static readonly string GetOriginalAndBackupDataByOriginalRIDs = "SELECT * FROM ViewOriginalAndBackupFiles Where RID IN ({0});";

           /// <summary>
           /// {0} is a time and {1} and {2} are a file name and directory, compared
           /// case-insensitively against either the original path or the alternate path. One
           /// subquery takes backups at or before {0}, newest first; the other takes later ones,
           /// oldest first. UNION also drops duplicate rows.
           /// </summary>
           public static readonly string GetFilesToRestoreByTime = "SELECT * FROM ( SELECT * FROM ViewOriginalAndBackupFiles Where BackupTime <= {0} AND lower(Org_FileName) = lower(\"{1}\") AND (lower(Org_FilePath) = lower(\"{2}\") OR  lower(Org_AlternatePath) = lower(\"{2}\"))ORDER BY BackupTime DESC)  UNION SELECT * FROM ( SELECT * FROM ViewOriginalAndBackupFiles Where BackupTime > {0} AND lower(Org_FileName) = lower(\"{1}\") AND (lower(Org_FilePath) = lower(\"{2}\") OR lower(Org_AlternatePath) = lower(\"{2}\")) ORDER BY BackupTime ASC) ";
            /// <summary>
            /// This SQL query returns the file metadata of all
            /// files match the TTL and also some information on the keys from other tables.
            /// Another Query is generated for the actual Delete (purge) .
            /// We this looping,When calling the delete statement from here we will encounter foreign key constraint.
            /// </summary>
            public static readonly string GetPurgeFiles =
                "SELECT o.RID, o.OriginalPathRID, o.BackupTime, o.BackupPathRID, o.ProcessRID, o.FileSize,f.Name as BackupFileName, d.RID as DirRID,d.Path as BackupDirPath " +
                "FROM Operations o "+
                    "INNER JOIN File f ON BackupTime <= {0} AND o.BackupPathRID=f.RID " +
                    "INNER JOIN Directory d ON f.DirRID=d.RID ORDER BY BackupTime ASC";

            /// <summary>
            /// Takes the row with the highest RID and joins Major and Minor with a dot, so a
            /// database seeded with the current constants reports "1.12".
            /// </summary>
            public static readonly string GetLatestSchemaVersion = "SELECT Major || '.' || Minor as 'Version' FROM SchemaVersion ORDER BY RID DESC LIMIT 1";
            #endregion
            //MaintenanceTasks
            public static readonly string GetSystemInternalProceduresLastTimeActivated = "SELECT ProcedureLastTimeActivated FROM  SystemInternalProcedures WHERE ProcedureID = \"{0}\";";
            /// <summary>
            /// Returns 1 or 0. The name is in single quotes and uses plain equality, which in
            /// SQLite's default collation is case-sensitive.
            /// </summary>
            public static readonly string GetIsFileExistByName = "SELECT EXISTS(SELECT 1 FROM File WHERE Name = '{0}' LIMIT 1);";
            public static readonly string GetBackupFilesNames = "SELECT F.Name AS FileName FROM Operations  " +
                                                                 "O INNER JOIN File F ON O.BackupPathRID = F.RID ";
            /// <summary>
            /// Unlike GetFilesToRestoreByTime, this checks only Org_FilePath and not the alternate
            /// path, ignoring case on both name and path.
            /// </summary>
            public static readonly string GetIsFileExistByFullPath = "SELECT EXISTS(SELECT 1 FROM ViewAllOriginalFiles WHERE lower(Org_FileName) = lower(\"{0}\") AND lower(Org_FilePath) = lower(\"{1}\")LIMIT 1);";
            

            #region telemetry
            /// <summary>
            /// The LEFT JOIN keeps operations that have no process. Those are counted under a NULL
            /// ProcessPath group.
            /// </summary>
            public static readonly string GetNumOfFilesPerProcess = "SELECT Process.ProcessPath , COUNT(OriginalPathRID) AS NumberOfFiles " +
                                                                  "FROM Operations " +
                                                                  "LEFT JOIN Process " +
                                                                  "ON Process.RID=Operations.ProcessRID " +
                                                                  "GROUP BY Process.ProcessPath";

            /// <summary>
            /// Lists each process path once among processes created after {0}, compared as a bare
            /// number.
            /// </summary>
            public static readonly string GetDifferentProcessPaths = "SELECT DISTINCT ProcessPath " +
                                                                     "FROM Process" +
                                                                     " WHERE Process.ProcessCreationTimeStamp >{0}";

            public static readonly string GetFilePath =
                                                        "SELECT File.Name,Directory.Path From File join Directory" +
                                                        " On File.DirRid=Directory.RID WHERE File.RID={0}";

            /// <summary>
            /// The WHERE filter on ProcessPath drops the rows the LEFT JOIN would leave unmatched.
            /// The names returned are original file names.
            /// </summary>
            public static readonly string GetFilesIndexAndSizePerProcess = "SELECT hp.ProcessPath, FileSize, h.Name " +
                                                                            "FROM Operations s " +
                                                                            "LEFT JOIN Process hp " +
                                                                            "ON s.ProcessRID = hp.RID " +
                                                                            "LEFT JOIN File h " +
                                                                            "ON s.OriginalPathRID = h.RID " +
                                                                            "WHERE ProcessPath=\"{0}\"";

            public static readonly string GetFileNamesAndSizes = "SELECT FileSize, h.Name " +
                                                                 "FROM Operations s " +
                                                                 "LEFT JOIN File h " +
                                                                 "ON s.OriginalPathRID = h.RID";

            /// <summary>
            /// COUNT(d.RID) counts joined rows, one per matching operation, not distinct folders.
            /// The LIKE prefix means {1} = "C:\Data" also matches "C:\Data2".
            /// </summary>
            public static readonly string GetCountFoldersPerProcess = "SELECT COUNT(d.RID) " +
                                                                      "FROM Operations o " +
                                                                      "INNER JOIN File f ON o.OriginalPathRID = f.RID  " +
                                                                      "INNER JOIN Directory d ON  f.DirRID = d.RID " +
                                                                      "LEFT JOIN Process p on o.ProcessRID = p.RID " +
                                                                      "WHERE p.ProcessPath=\"{0}\" " +
                                                                      "AND d.Path LIKE \"{1}%\"";


            /// <summary>
            /// Selects original files by the process's creation timestamp and ID together, the same
            /// pair that identifies a process row.
            /// </summary>
            public static readonly string GetBackedupFilesPerProcess = "SELECT f.Name, d.Path, o.BackupTime " +
                                                                       "from Operations o " +
                                                                       "INNER JOIN File f  ON o.OriginalPathRID = f.RID " +
                                                                       "INNER JOIN Directory d ON f.DirRID = d.RID " +
                                                                       "LEFT JOIN Process p on o.ProcessRID = p.RID " +
                                                                       "WHERE p.ProcessCreationTimeStamp=\"{0}\" " +
                                                                       "AND p.ProcessID=\"{1}\"";
            #endregion

            /// <summary>
            /// Operations rows reference File and Process rows, so the operation is deleted first
            /// and the rows it pointed to afterwards.
            /// </summary>
            public static readonly string DeleteOperationsByRID = "Delete FROM Operations Where RID = {0};";
            public static readonly string DeleteFileByRID = "Delete FROM File Where RID = {0};";
            public static readonly string DeleteDirectoryByRID = "Delete FROM Directory Where RID = {0};";
            public static readonly string DeleteProcessByRID = "Delete FROM Process Where RID = {0};";
            /// <summary>
            /// Purge order: copy the RIDs of operations up to {0} into Temp, delete those
            /// operations, then delete the original files, backup files and processes in Temp that
            /// no remaining operation uses, and finally empty Temp. The RIDs must be copied first
            /// because they cannot be recovered once the operations are deleted.
            /// </summary>
            public static string PurgeInsertIntoTemp = "INSERT INTO Temp  SELECT OriginalPathRID,BackupPathRID,ProcessRID FROM Operations WHERE RID <= {0}";
            public static string PurgeDeleteOperations = "Delete FROM Operations WHERE Operations.RID <= {0}";
            /// <summary>
            /// A File row found in Temp is kept if any surviving operation still has it as its
            /// original path. Only File rows left unused are deleted.
            /// </summary>
            public static string PurgeDeleteOrgFiles = "Delete FROM File WHERE RID in (SELECT OrgFile From Temp WHERE OrgFile NOT IN (SELECT OriginalPathRID from Temp INNER JOIN Operations ON Temp.OrgFile == Operations.OriginalPathRID))";
            public static string PurgeDeletebckFiles = "Delete FROM File WHERE RID in (SELECT BackupFile From Temp WHERE BackupFile NOT IN (SELECT BackupPathRID from Temp INNER JOIN Operations ON Temp.BackupFile == Operations.BackupPathRID))";
            public static string PurgeDeleteProcess = "Delete FROM Process WHERE RID in (SELECT Process From Temp WHERE Process  NOT IN (SELECT ProcessRID from Temp INNER JOIN Operations ON Temp.Process == Operations.ProcessRID))";
            /// <summary>
            /// Empties Temp so the next purge starts from only its own RIDs.
            /// </summary>
            public static string PurgeDeleteTemp = "Delete FROM Temp";
        }

        public static class SQLite
        {

            #region Db names

            // Change this name to allow side-by-side of old DB; useful for migrations for example.
            internal const string SQLITE_DB_NAME = "BackupRestoration.db";
            /// <summary>
            /// The major and minor values are written into SchemaVersion by the schema script, and
            /// GetLatestSchemaVersion reads them back as "Major.Minor".
            /// </summary>
            internal const int DB_SCHEMA_MAJOR_VERSION = 1;
            internal const int DB_SCHEMA_MINOR_VERSION = 12;
            public const int SQL_ERROR = -1;

            #endregion
        }
    }
    /// <summary>
    /// Copies rows between databases in two phases. LoadData buffers each table in memory, and
    /// MigrateData inserts the buffered rows inside one transaction.
    /// </summary>
    public class DataMigration : IDisposable
    {
        #region Members
        /// <summary>
        /// One LoadedTable per SqlStatements pair, kept in the order LoadData received the pairs,
        /// which is also the order MigrateData inserts them.
        /// </summary>
        private List<LoadedTable> _data;
        #endregion

        #region consts
        /// <summary>
        /// Turning foreign keys off lets the buffered tables be inserted in any order, even when a
        /// child row comes before its parent.
        /// </summary>
        private const string DisableForeignKeyConstraints = "PRAGMA foreign_keys = false;";
        private const string EnableForeignKeyConstraints = "PRAGMA foreign_keys = true;";
        private static Type _source = typeof(DataMigration);
        #endregion

        public DataMigration()
        {
            _data = new List<LoadedTable>();
        }

        /// <summary>
        /// Runs each SelectQuery on the given connection and keeps every returned row. Calling it
        /// twice appends a second set of tables rather than replacing the first.
        /// </summary>
        public void LoadData(SQLiteDB connection, List<SqlStatements> migrationStatements)
        {
            foreach (var statement in migrationStatements)
            {
                LoadedTable tableData = new LoadedTable(statement);

                var rows = connection.ExecuteReader(statement.SelectQuery);
                foreach (var row in rows)
                {
                    tableData.Rows.Add(row);
                }

                _data.Add(tableData);
            }
        }

        /// <summary>
        /// With nothing loaded, this logs and returns without touching the connection, so CreateDB
        /// can call it on every creation.
        /// </summary>
        public void MigrateData(SQLiteDB connection)
        {
            Logger.Instance.WriteLog(_source, EPNetUtils.Core.LogLevel.Debug, "Starting data migration.");

            if (_data == null || _data.Count == 0)
            {
                Logger.Instance.WriteLog(_source, EPNetUtils.Core.LogLevel.Debug, "No data loaded for migration.");
                return;
            }

            connection.Execute(DisableForeignKeyConstraints);
            connection.BeginTransaction();
            try
            {
                foreach (var item in _data)
                {
                    foreach (var row in item.Rows)
                    {
                        // Enumerating a NameValueCollection yields its keys, so the values follow
                        // column order. The InsertQuery parameters must use that same order.
                        var rowValues = from e in row.Cast<string>() // row is a namevalue object
                                        select row[e];

                        var rowValArr = rowValues.ToArray();
                        connection.ExecuteScalar<int>(item.Statements.InsertQuery, rowValArr);
                    }

                    // Each table's rows are released once inserted, keeping memory lower while
                    // later tables are processed.
                    item.Rows.Clear();
                }
                connection.CommitTransaction();
            }
            catch (Exception ex)// Not much to do in case of exception, of this migration the begining (with proper logging)
            {
                // The exception is rethrown after the rollback, so CreateDB catches it, logs it
                // and returns false.
                Logger.Instance.ErrorFormat(_source, string.Format("Exception occurred during data migration - ex={0}", ex.ToString()));
                connection.RollbackTransaction();
                throw;
            }

            // Reached only after a successful commit.
            connection.Execute(EnableForeignKeyConstraints);

            Logger.Instance.WriteLog(_source, EPNetUtils.Core.LogLevel.Info, "Data migration was completed successfully.");
        }

        /// <summary>
        /// Clears only the buffered rows; the connection passed to LoadData and MigrateData is
        /// owned by the caller.
        /// </summary>
        public void Dispose()
        {
            _data.Clear();
        }
    }

    /// <summary>
    /// Since we are unable to fetch the whole data at once if data it too big, we will help us with the
    /// suggested struct to hold both the select and insert queries.
    /// when loading the data we will insert the new rows as we select them and then clear it to reduce memory usage.
    /// </summary>
    public struct SqlStatements
    {
        public string SelectQuery { get; private set; }
        public string InsertQuery { get; private set; }
        public SqlStatements(string selectQuery, string insertQuery)
        {
            SelectQuery = selectQuery;
            InsertQuery = insertQuery;
        }
    }

    /// <summary>
    /// Holds one table's buffered rows together with the select and insert text used to read and
    /// write them.
    /// </summary>
    public class LoadedTable
    {
        public List<NameValueCollection> Rows { get; set; }
        public SqlStatements Statements { get; set; }

        public LoadedTable(SqlStatements statements)
        {
            Statements = statements;
            Rows = new List<NameValueCollection>();
        }
    }

    /// <summary>
    /// Base class for one SQLite database file. Subclasses decide through HandleExistingDB what to
    /// do when the file already exists.
    /// </summary>
    public abstract class SqliteAccess : IDisposable
    {
        #region Members

        /// <summary>
        /// Static, so every instance shares it, and each constructor overwrites the value set by
        /// the previous one.
        /// </summary>
        private static string _connectionString;

        public DataMigration MigrationHelper { get; private set; }
        public SQLiteDB Connection { get; private set; }

        public bool IsInitialized { get; private set; }

        #endregion

        #region CTOR
        /// <summary>
        /// IsInitialized is always false at this point, so only useExistingDb decides whether
        /// creation or migration runs. Passing true just opens the connection.
        /// </summary>
        internal SqliteAccess(string dbDirPath, string dbName, string dbSqlSchema, bool useExistingDb = false)
        {
            _connectionString = ConnectionStringHelper.BuildConnectionString(dbName, dbDirPath);
            Connection = new SQLiteDB(_connectionString);
            MigrationHelper = new DataMigration();
            // Initialize appropriate DB (system or code created) schema and status
            if (!IsInitialized && !useExistingDb)
            {
                CreateOrMigrateDb(dbSqlSchema, dbDirPath);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Creates the database if needed
        /// </summary>
        /// <returns></returns>
        private bool CreateOrMigrateDb(string dbSqlSchema, string dbDirPath = null)
        {
            // Returns at once when a previous run succeeded, so repeated calls do no work.
            if (IsInitialized)
            {
                return true;
            }

            if (dbDirPath == null)
            {
                dbDirPath = "C:\\ProgramData\\WeldeVel\\DBStore";
            }

            // Creates the folder and any missing parents before the database file is checked or
            // created; it does nothing if the folder exists.
            Directory.CreateDirectory(dbDirPath);
            // The file path comes from the connection string rather than dbDirPath, so it is the
            // path the constructor built from dbName.
            string dbPath = ConnectionStringHelper.GetDataSource(_connectionString);
            
            if (!File.Exists(dbPath))
            {
                Logger.Instance.DebugFormat(GetType(), "Create new DB");
                IsInitialized = CreateDB(dbSqlSchema, dbPath);
            }
            else
            {
                // Handle existing DB will return true if DB handling was successful (no need to CREATE DB),
                // or false if was unable to migrate/handle DB (need to CREATE DB)
                var isDbHandled = HandleExistingDB(dbPath);
                // CreateDB runs only when HandleExistingDB returns false. CreateDB itself returns
                // false while the file exists, so this fallback succeeds only if HandleExistingDB
                // removed the file.
                if ((!isDbHandled && CreateDB(dbSqlSchema, dbPath)) || isDbHandled)
                {
                    IsInitialized = true;
                }
                else 
                {
                    IsInitialized = false;
                }
            }

            // Releases the connection and clears the migration buffer whichever branch ran, so
            // later use of Connection meets a disposed object.
            Dispose();

            return IsInitialized;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Returns true only when the file did not exist and the schema plus any buffered migration
        /// completed. Any exception is logged and becomes false.
        /// </summary>
        private bool CreateDB(string dbSqlSchema, string dbPath)
        {
            // Nothing to do if db is already exists
            if (File.Exists(dbPath))
            {
                return false;
            }

            try
            {
                // The file is created first, then the schema and migrated rows are written through
                // Connection, whose connection string points at the same path.
                SQLiteDB.Create(dbPath);
                Connection.Execute(dbSqlSchema);
                MigrationHelper.MigrateData(Connection);
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat(GetType(), string.Format("Exception occurred during DB creation - ex={0}", ex.ToString()));

                return false;
            }

            return true;
        }

        #endregion

        public void Dispose()
        {
            Connection.Dispose();
            MigrationHelper.Dispose();
        }

        /// <summary>
        /// Returns true when the existing file is usable as it is. Returning false sends
        /// CreateOrMigrateDb into CreateDB.
        /// </summary>
        protected abstract bool HandleExistingDB(string dbPath);
    }

    /// <summary>
    /// Manage the database connection strings
    /// </summary>
    public class ConnectionStringHelper
    {
        private const string DEFAULT_DB_PATH = "C:\\ProgramData\\WeldeVel\\DBStore";

        #region Public methods

        /// <summary>
        /// Builds the database connection string
        /// </summary>
        /// <param name="dbName">database name</param>
        /// <param name="dbDirPath">database folder path</param>
        /// <returns></returns>
        public static string BuildConnectionString(string dbName, string dbDirPath = DEFAULT_DB_PATH)
        {
            // An empty or null name yields an empty string, which has no Data Source key for
            // GetDataSource to read.
            if (string.IsNullOrEmpty(dbName))
            {
                return string.Empty;
            }

            var dbStringBuilder = new System.Data.Common.DbConnectionStringBuilder();
            string fullPath;
            // A null or empty folder falls back to the default path, the same default the optional
            // parameter uses.
            if (string.IsNullOrEmpty(dbDirPath))
            {
                fullPath = Path.Combine(DEFAULT_DB_PATH, dbName);
            }
            else
            {
                fullPath = Path.Combine(dbDirPath, dbName);
            }

            dbStringBuilder.Add("Data Source", fullPath);
            dbStringBuilder.Add("foreign keys", "true");
            return dbStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Fetchs the database source path from the connectionstring
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static string GetDataSource(string connectionString)
        {
            var dbStringBuilder = new System.Data.Common.DbConnectionStringBuilder();
            dbStringBuilder.ConnectionString = connectionString;
            // The DbConnectionStringBuilder indexer throws when the key is absent, as it is for an
            // empty connection string.
            return (string)dbStringBuilder["Data Source"];
        }
        #endregion
    }
}
