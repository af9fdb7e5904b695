/*
 * Holds the fixed text that the backup and restore component runs against its SQLite store. That
 * text includes the script that builds a new database and the command strings for recording,
 * querying, deleting and purging backups. Alongside it are fixed folder, registry and file names.
 * The command strings carry {0}-style placeholders that are replaced before execution, while the
 * schema script is complete text built once when its class is first used. In the data model, each
 * backup Operation ties an original File and a backup File, each inside a Directory, to the
 * Process that caused it and a reason row. UpgradeTables pairs a read query with a write template
 * for each table whose rows are carried across schema versions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace BackupAndRestoration.Globals
{
    /// <summary>
    /// Contains only nested types, each grouping related literals; the outer class has no members
    /// of its own.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The class is used for migration tables data after an upgrade.
        /// We insert datta to a table uing Insert query and Select to retrieve all data from the original table after an upgrade
        /// </summary>
        public class BackupTable
        {
            /// <summary>
            /// Pairs a SELECT that reads the rows to carry over with an INSERT template that writes
            /// one row back. In the only registered entry, the SELECT returns a single column,
            /// Path, and the INSERT has a single placeholder, {0}, for it.
            /// </summary>
            public BackupTable(string _select, string _insert)
            {
                Select = _select;
                Insert = _insert;
            }

            public string Select { get; set; }
            public string Insert { get; set; }
            /// <summary>
            /// Holds the rows read with Select, one NameValueCollection each. The list starts empty
            /// for every instance, and nothing in this class fills or clears it.
            /// </summary>
            public List<NameValueCollection> Rows = new List<NameValueCollection>();
        }

        /// <summary>
        /// Inserts whose batch ends in select last_insert_rowid() yield the new row's RID as the
        /// batch's last result. That works because every RID column here is an INTEGER PRIMARY KEY
        /// and so is the table's rowid.
        /// </summary>
        public static class SQLCommands
        {
            /// <summary>
            /// Filled once by the static constructor with a single entry. Readonly fixes the list
            /// reference, not its contents.
            /// </summary>
            public static readonly List<BackupTable> UpgradeTables = new List<BackupTable>();

            // Insert commands
            public static readonly string InsertDirectoryRecord = "INSERT INTO Directory (Path,AlternatePath) VALUES (\"{0}\", \"{1}\");select last_insert_rowid();";
            /// <summary>
            /// Finds a directory by exact Path and returns its RID, using SQLite's default
            /// case-sensitive = comparison; AlternatePath is not consulted. Together with
            /// InsertDirectoryRecord, whose batch also ends in a RID, the caller gets one RID back
            /// whether the row was found or newly added.
            /// </summary>
            public static readonly string SelectDirectoryRecord = "SELECT RID FROM Directory WHERE Path =\"{0}\"";
            /// <summary>
            /// {1} is the RID of the directory holding the file. Name is not unique in the schema,
            /// so the lookup on the next line needs both the name and the directory RID.
            /// </summary>
            public static readonly string InsertFileRecord = "INSERT INTO File (Name, DirRID) VALUES (\"{0}\", \"{1}\");select last_insert_rowid();";
            public static readonly string SelectFileRecord = "SELECT RID FROM File WHERE Name=\"{0}\" AND DirRID= \"{1}\"";
            /// <summary>
            /// Process rows keep the process ID as text, plus the image path and creation time. The
            /// lookup below matches all three, because the same process ID can be reused by a
            /// different process at another time.
            /// </summary>
            public static readonly string InsertProcessRecord = "INSERT INTO Process (ProcessID, ProcessPath, ProcessCreationTimeStamp) VALUES (\"{0}\", \"{1}\", \"{2}\");select last_insert_rowid();";
            public static readonly string SelectProcessRecord = "SELECT RID FROM Process WHERE ProcessID=\"{0}\" AND ProcessPath= \"{1}\" AND ProcessCreationTimeStamp= \"{2}\"";
            /// <summary>
            /// Stores one row per backup event: {0} is the original File RID, {1} the backup time,
            /// {2} the backup File RID, {3} a reason RID, {4} the Process RID and {5} the size.
            /// Reason RIDs in LK_BackupReason are the BackupReasons enum values. Unlike the other
            /// inserts, this one returns no RID.
            /// </summary>
            public static readonly string InsertOperationsRecord = "INSERT INTO Operations (OriginalPathRID, BackupTime, BackupPathRID, BackupReason, ProcessRID, FileSize) VALUES (\"{0}\", \"{1}\", \"{2}\", \"{3}\", \"{4}\", \"{5}\");";
            /// <summary>
            /// The table has no unique key, so inserting the same path twice keeps two rows;
            /// DeleteInternalUsedDirectories removes all of them at once.
            /// </summary>
            public static readonly string InsertInternalUsedDirectory = "INSERT INTO InternalUsedDirectories (Path,SID) VALUES (\"{0}\",\"{1}\");";
            /// <summary>
            /// All three values are inserted unquoted: {0} is the activation time, {1} the outcome
            /// code and {2} the ProcedureID. ProcedureID is not a key, so every row with that ID is
            /// updated. The schema script seeds one row per procedure, with time 0 and the
            /// NotActivated outcome.
            /// </summary>
            public static readonly string UpdateSystemInternalProcedures = "UPDATE SystemInternalProcedures SET ProcedureLastTimeActivated = {0}, LastActivatedStatus={1} WHERE ProcedureID = {2};";

            // Get commands
            public static readonly string GetOperationsByRIDs = "SELECT * FROM Operations Where RID IN ({0});";
            /// <summary>
            /// {0} is an already joined list of RIDs; for example, 3,7,9 gives IN (3,7,9), and an
            /// empty list gives IN (), which SQLite accepts and which matches nothing. Because the
            /// view uses inner joins, operations whose File or Directory row is gone are left out.
            /// </summary>
            public static readonly string GetOriginalFilesDataByRIDs = "SELECT * FROM ViewAllOriginalFiles Where OriginalPathRID IN ({0});";
            /// <summary>
            /// Uses the same list form, matched against BackupPathRID. The view adds the backup
            /// file's name and folder, the reason name and the process path. Reason and process are
            /// joined left, so a missing one gives NULL instead of dropping the row.
            /// </summary>
            public static readonly string GetBackupFilesDataByRIDs = "SELECT * FROM ViewAllBackupFiles Where BackupPathRID IN ({0});";
            /// <summary>
            /// Returns total bytes across all operations. SUM skips NULL FileSize values and
            /// returns NULL rather than 0 when Operations is empty, so the reader must handle a
            /// NULL result.
            /// </summary>
            public static readonly string GetCurrentTotalFileSize = "select SUM(FileSize) from Operations;";
            /// <summary>
            /// Here the list is matched against the Operations RID. Each row carries both the
            /// original-file columns and the backup-file columns of that operation, joined on their
            /// shared BackupPathRID.
            /// </summary>
            public static readonly string GetOriginalAndBackupDataByOriginalRIDs = "SELECT * FROM ViewOriginalAndBackupFiles Where RID IN ({0});";
            /// <summary>
            /// {0} is a time in the units BackupTime is stored in, {1} a file name, and {2} a
            /// directory path matched against either Path or AlternatePath, all compared
            /// case-insensitively through lower(). The first half picks backups at or before {0}
            /// and the second those after it; UNION combines them and drops identical rows. For
            /// example, with backups at 100, 200 and 300 and {0}=250, the first half yields 100 and
            /// 200 and the second yields 300.
            /// </summary>
            public static readonly string GetFilesToRestoreByTime = "SELECT * FROM "+
                                                                        "( SELECT * FROM ViewOriginalAndBackupFiles " +
                                                                            "Where BackupTime <= {0} " +
                                                                            "AND lower(Org_FileName) = lower(\"{1}\") AND (lower(Org_FilePath) = lower(\"{2}\") "+
                                                                            "OR  lower(Org_AlternatePath) = lower(\"{2}\"))"+
                                                                            "ORDER BY BackupTime DESC)  "+
                                                                    "UNION "+
                                                                    "SELECT * FROM "+
                                                                        "( SELECT * FROM ViewOriginalAndBackupFiles " +
                                                                            "Where BackupTime > {0} " +
                                                                            "AND lower(Org_FileName) = lower(\"{1}\") AND (lower(Org_FilePath) = lower(\"{2}\") "+
                                                                            "OR lower(Org_AlternatePath) = lower(\"{2}\")) "+
                                                                            "ORDER BY BackupTime ASC) ";

            /// <summary>
            /// Lists every backup taken at or before {0}, oldest first, with the backup file's name
            /// and its directory RID and path. The time test sits in the first ON clause, which for
            /// an inner join filters exactly as a WHERE would. For example, {0}=500 returns
            /// operations stamped 120, 480 and 500 in that order and leaves out 510.
            /// </summary>
            public static readonly string GetPurgeFiles = "SELECT o.RID, o.OriginalPathRID, o.BackupTime, o.BackupPathRID, o.ProcessRID, o.FileSize," +
                                                            "f.Name as BackupFileName, d.RID as DirRID,d.Path as BackupDirPath " +
                                                            "FROM Operations o " +
                                                                "INNER JOIN File f " +
                                                                "ON BackupTime <= {0} AND o.BackupPathRID=f.RID " +
                                                                "INNER JOIN Directory d " +
                                                                "ON f.DirRID=d.RID " + 
                                                                        "ORDER BY BackupTime ASC";
            /// <summary>
            /// Returns the most recently inserted version as text of the form Major.Minor. For a
            /// database made by the schema script that text is 1.11, built from
            /// DB_SCHEMA_MAJOR_VERSION 1 and DB_SCHEMA_MINOR_VERSION 11. With an empty table the
            /// query returns no row at all.
            /// </summary>
            public static readonly string GetLatestSchemaVersion = "SELECT Major || \'.\' || Minor as \'Version\' FROM SchemaVersion"
                                                                + " ORDER BY RID DESC LIMIT 1";

            /// <summary>
            /// Reads the stored activation time of one procedure. A procedure never run still holds
            /// the seeded 0, the same value as Defaults.TIME_EMPTY.
            /// </summary>
            public static readonly string GetSystemInternalProceduresLastTimeActivated = "SELECT ProcedureLastTimeActivated FROM " +
                                                                                        " SystemInternalProcedures WHERE ProcedureID = \"{0}\";";
            /// <summary>
            /// Returns 1 or 0 and never NULL. It checks the bare Name across all of File, covering
            /// originals and backups in any directory.
            /// </summary>
            public static readonly string GetIsFileExistByName = "SELECT EXISTS(SELECT 1 FROM File WHERE Name = '{0}' LIMIT 1);";

            /// <summary>
            /// Returns the names of every backup file referenced by an operation. With no DISTINCT,
            /// a file referenced by several operations appears once per operation.
            /// </summary>
            public static readonly string GetBackupFilesNames = "SELECT F.Name AS FileName FROM Operations " +
                                                                 " O INNER JOIN File F ON O.BackupPathRID = F.RID ";

            /// <summary>
            /// Returns 1 or 0 for whether some operation's original file has name {0} in directory
            /// {1}, compared case-insensitively. Unlike GetFilesToRestoreByTime, it does not check
            /// AlternatePath.
            /// </summary>
            public static readonly string GetIsFileExistByFullPath = "SELECT EXISTS(SELECT 1 FROM ViewAllOriginalFiles WHERE lower(Org_FileName) = lower(\"{0}\")" +
                                                                                        " AND lower(Org_FilePath) = lower(\"{1}\")" +
                                                                                        "LIMIT 1);";
            /// <summary>
            /// Counts operations per process path, not distinct files, since OriginalPathRID is
            /// never NULL. The LEFT JOIN keeps operations with no matching Process row and groups
            /// them under a NULL ProcessPath.
            /// </summary>
            public static readonly string GetNumOfFilesPerProcess = "SELECT Process.ProcessPath , COUNT(OriginalPathRID) AS NumberOfFiles FROM Operations LEFT JOIN Process ON Process.RID=Operations.ProcessRID GROUP BY Process.ProcessPath";
            /// <summary>
            /// {0} is an exclusive lower bound on creation time. Each path is listed once, however
            /// many processes ran from it after that time.
            /// </summary>
            public static readonly string GetDifferentProcessPaths = "SELECT DISTINCT ProcessPath FROM Process WHERE Process.ProcessCreationTimeStamp >{0}";
            /// <summary>
            /// {0} is a File RID and goes in unquoted. Returns the file's name and its directory
            /// path, or no row if either row is missing.
            /// </summary>
            public static readonly string GetFilePath = "SELECT File.Name,Directory.Path From File join Directory On File.DirRid=Directory.RID WHERE File.RID={0}";
            /// <summary>
            /// For one process path {0}, returns one row per operation with its size and original
            /// file name. The WHERE on ProcessPath drops operations without a Process row, so this
            /// left join behaves as an inner join.
            /// </summary>
            public static readonly string GetFilesIndexAndSizePerProcess = "SELECT hp.ProcessPath, FileSize, h.Name FROM Operations s LEFT JOIN Process hp ON s.ProcessRID = hp.RID LEFT JOIN File h ON s.OriginalPathRID = h.RID WHERE ProcessPath=\"{0}\"";
            /// <summary>
            /// Returns every operation's size with its original file name. The left join keeps an
            /// operation whose File row is gone, giving it a NULL name.
            /// </summary>
            public static readonly string GetFileNamesAndSizes = "SELECT FileSize, h.Name FROM Operations s LEFT JOIN File h ON s.OriginalPathRID = h.RID";
            /// <summary>
            /// Returns every column, SID included, unlike the Select registered in UpgradeTables,
            /// which reads only Path.
            /// </summary>
            public static readonly string GetInternalUsedDirectories = "SELECT * FROM InternalUsedDirectories";
            /// <summary>
            /// Counts operations of process path {0} whose original file's directory starts with
            /// {1}; the result is a count of operations, not of distinct directories. LIKE treats %
            /// and _ in {1} as wildcards and ignores case for ASCII letters. For example, C:\Data
            /// matches both C:\Data\a and C:\DataOld, while C:\Data\ matches only the first.
            /// </summary>
            public static readonly string GetCountFoldersPerProcess = "SELECT COUNT(d.RID) FROM Operations o INNER JOIN File f ON o.OriginalPathRID = f.RID " +
                                                                                            " INNER JOIN Directory d ON  f.DirRID = d.RID LEFT JOIN Process p" +
                                                                                            " on o.ProcessRID = p.RID WHERE p.ProcessPath=\"{0}\" AND d.Path LIKE \"{1}%\"";
            /// <summary>
            /// The placeholder order here is creation time {0}, then process ID {1}, the reverse of
            /// the Process insert and lookup. Returns the original file name, folder and backup
            /// time for each of that process's operations.
            /// </summary>
            public static readonly string GetBackedupFilesPerProcess = "SELECT f.Name, d.Path, o.BackupTime" +
                                                                                        " from Operations o INNER JOIN File f " +
                                                                                        " ON o.OriginalPathRID = f.RID INNER JOIN Directory d ON f.DirRID = d.RID" +
                                                                                        " LEFT JOIN Process p on o.ProcessRID = p.RID WHERE p.ProcessCreationTimeStamp=\"{0}\" AND p.ProcessID=\"{1}\"";
            // Delete commands
            public static readonly string DeleteOperationsByRID = "Delete FROM Operations Where RID = {0};";
            /// <summary>
            /// Removes a single row by RID. The schema declares no ON DELETE actions, so rows
            /// elsewhere that point at this RID are left as they are.
            /// </summary>
            public static readonly string DeleteFileByRID = "Delete FROM File Where RID = {0};";
            public static readonly string DeleteDirectoryByRID = "Delete FROM Directory Where RID = {0};";
            public static readonly string DeleteProcessByRID = "Delete FROM Process Where RID = {0};";
            /// <summary>
            /// Has no WHERE clause, so it clears the whole table.
            /// </summary>
            public static readonly string DeleteInternalUsedDirectories = "Delete FROM InternalUsedDirectories;";

            //Purge commands
            public static string PurgeInsertIntoTemp = "INSERT INTO Temp "+
                                        " SELECT OriginalPathRID,BackupPathRID,ProcessRID FROM Operations WHERE RID <= {0}";
            /// <summary>
            /// Must run after PurgeInsertIntoTemp with the same {0}, because once these rows are
            /// gone Temp is the only record of which files and processes they used. The threshold
            /// is an Operations RID, not a backup time.
            /// </summary>
            public static string PurgeDeleteOperations = "Delete FROM Operations WHERE Operations.RID <= {0}";
            /// <summary>
            /// Deletes original File rows listed in Temp that no remaining operation still uses as
            /// its original. The subquery returns the RIDs still referenced, and NOT IN spares
            /// those. Before PurgeDeleteOperations runs, every listed file is still referenced, so
            /// this deletes nothing. For example, if Temp holds 4 and 5 and a surviving operation
            /// points at 5, only File 4 is deleted.
            /// </summary>
            public static string PurgeDeleteOrgFiles = "Delete FROM File WHERE RID in (SELECT OrgFile From Temp "+
                                       "WHERE OrgFile NOT IN (SELECT OriginalPathRID from Temp INNER JOIN Operations "+
                                       "ON Temp.OrgFile == Operations.OriginalPathRID))";
            /// <summary>
            /// Applies the same orphan test to backup files, checked against BackupPathRID.
            /// </summary>
            public static string PurgeDeletebckFiles = "Delete FROM File WHERE RID in (SELECT BackupFile From Temp " +
                                        "WHERE BackupFile NOT IN (SELECT BackupPathRID from Temp INNER JOIN" +
                                        " Operations ON Temp.BackupFile == Operations.BackupPathRID))";
            /// <summary>
            /// Applies the same orphan test to Process rows, checked against ProcessRID. No purge
            /// command removes Directory rows, even after all their files are gone.
            /// </summary>
            public static string PurgeDeleteProcess = "Delete FROM Process WHERE RID in (SELECT Process From Temp " +
                                        "WHERE Process  NOT IN (SELECT ProcessRID from Temp INNER JOIN Operations " +
                                        "ON Temp.Process == Operations.ProcessRID))";
            /// <summary>
            /// Empties Temp, which has no key, so the next purge's orphan tests see only that
            /// purge's own RIDs instead of an accumulating pile.
            /// </summary>
            public static string PurgeDeleteTemp = "Delete FROM Temp";

            /// <summary>
            /// Runs once, before any SQLCommands member is first used, and registers the single
            /// table whose rows are carried across upgrades.
            /// </summary>
            static SQLCommands()
            {
                // Only Path is read and written back, so carried-over rows get a NULL SID. The
                // INSERT supplies no RID, so the database assigns fresh ones.
                UpgradeTables.Add(new BackupTable("SELECT PATH FROM InternalUsedDirectories",
                    "INSERT INTO InternalUsedDirectories (Path) VALUES (\"{0}\");"));
            }
        }

        /// <summary>
        /// Holds one script meant for an empty SQLite database; it creates every table, view and
        /// index and seeds SchemaVersion, SystemInternalProcedures and LK_BackupReason. Its CREATE
        /// TABLE and CREATE VIEW statements lack IF NOT EXISTS, unlike the indexes, so on an
        /// existing database the script stops at the first table.
        /// </summary>
        internal static class SQLSchema
        {
            /// <summary>
            /// Operations is the hub: each row points at an original File and a backup File, each
            /// linked to a Directory by DirRID, plus an optional Process and a reason.
            /// LK_BackupReason uses the BackupReasons enum values as RIDs and their names as Name.
            /// ViewOriginalAndBackupFiles pairs original-file rows with backup-file rows sharing a
            /// BackupPathRID. Temp is scratch space for the purge commands. CreationDate is taken
            /// from DateTime.Now when this class is initialized, not when the script runs.
            /// </summary>
            public static readonly string SQLBackupRestorationSchema = "CREATE TABLE Directory" +
                                                                       "( " +
                                                                       "RID INTEGER PRIMARY KEY NOT NULL, " +
                                                                       "Path TEXT NOT NULL," +
                                                                       "AlternatePath TEXT NULL" +
                                                                       "); " +

                                                                       "CREATE TABLE File" +
                                                                       "( " +
                                                                       "RID INTEGER PRIMARY KEY NOT NULL,  " +
                                                                       "Name TEXT NOT NULL, "+
                                                                       "DirRID INTEGER NOT NULL,"+
                                                                       "FOREIGN KEY (DirRID) REFERENCES Directory(RID)" +
                                                                       "); " +

                                                                       "CREATE TABLE Process" +
                                                                       "( "+
                                                                       "RID INTEGER PRIMARY KEY NOT NULL, "+
                                                                       "ProcessID TEXT NOT NULL, "+
                                                                       "ProcessPath TEXT, "+
                                                                       "ProcessCreationTimeStamp INTEGER "+
                                                                       "); " +

                                                                       "CREATE TABLE LK_BackupReason"+
                                                                       "( "+
                                                                       "RID INTEGER PRIMARY KEY NOT NULL, " +
                                                                       "Name        TEXT NOT NULL,"+
                                                                       "Description TEXT "+
                                                                       "); " +

                                                                       "CREATE TABLE Operations" +
                                                                       "(" +
                                                                       "RID INTEGER PRIMARY KEY NOT NULL, " +
                                                                       "OriginalPathRID INTEGER NOT NULL,  " +
                                                                       "BackupTime INTEGER NOT NULL,  " +
                                                                       "BackupPathRID INTEGER NOT NULL,  " +
                                                                       "BackupReason INTEGER, " +
                                                                       "ProcessRID INTEGER, " +
                                                                       "FileSize INTEGER, " +
                                                                       "FOREIGN KEY (OriginalPathRID) REFERENCES File(RID)," +
                                                                       "FOREIGN KEY (BackupPathRID) REFERENCES File(RID)," +
                                                                       "FOREIGN KEY (ProcessRID) REFERENCES Process(RID)" +
                                                                       "FOREIGN KEY (BackupReason) REFERENCES LK_BackupReason(RID)" +
                                                                       "); " +
                                                                       
                                                                       "CREATE TABLE SystemInternalProcedures" +
                                                                       "( " +
                                                                       "RID INTEGER PRIMARY KEY NOT NULL, " +
                                                                       "ProcedureID INTEGER NOT NULL, " +
                                                                       "ProcedureDesc TEXT NOT NULL, " +
                                                                       "ProcedureLastTimeActivated INTEGER, " +
                                                                       "LastActivatedStatus INTEGER " +
                                                                       "); " +

                                                                       "CREATE TABLE SchemaVersion"+
                                                                       "( "+
                                                                       "RID INTEGER PRIMARY KEY NOT NULL, " +
                                                                       "Major        INTEGER NOT NULL, "+
                                                                       "Minor        INTEGER NOT NULL, "+
                                                                       "CreationDate INTEGER NOT NULL "+
                                                                       "); " +


                                                                       "CREATE TABLE InternalUsedDirectories" +
                                                                       "( " +
                                                                       "RID INTEGER PRIMARY KEY NOT NULL, " +
                                                                       "Path        TEXT NOT NULL, " +
                                                                       "SID         TEXT NULL " +
                                                                       "); " +

                                                                       "CREATE TABLE Temp" +
                                                                       "( " +
                                                                       "OrgFile INTEGER NOT NULL, " +
                                                                       "BackupFile INTEGER NOT NULL," +
                                                                       "Process INTEGER NOT NULL" +
                                                                       "); " +

                                                                       // this view will return a join between Operations and Directory,File and Process tables by OriginalRID 
                                                                       "CREATE VIEW ViewAllOriginalFiles " +
                                                                       "AS select " +
                                                                            "o.RID, " +
                                                                            "o.BackupPathRID, " +
                                                                            "o.OriginalPathRID, " +
                                                                            "o.FileSize, " +
                                                                            "d.Path as 'Org_FilePath', " +
                                                                            "d.AlternatePath as 'Org_AlternatePath', " +
                                                                            "f.Name as 'Org_FileName', " +
                                                                            "f.RID as 'Org_File_RID', " +
                                                                            "d.RID as 'Org_Directory_RID', " +
                                                                            "p.RID as 'Org_Process_RID', "+
                                                                            "o.RID as 'Org_Operations_RID'" +        
                                                                            "from Operations o " +
                                                                            "inner join File f on o.OriginalPathRID = f.RID  "+
                                                                            "inner join Directory d on  f.DirRID = d.RID " +
                                                                            "left join Process p on o.ProcessRID = p.RID;" +

                                                                       // this view will return a join between Operations and Directory,File and Process tables by BackupRID 
                                                                       "CREATE VIEW ViewAllBackupFiles " +
                                                                       "AS select " +
                                                                            "o.RID, " +
                                                                            "o.BackupPathRID, " +
                                                                            "o.BackupTime, " +
                                                                            "o.FileSize, " +
                                                                            "l.Name as 'BackupReason', " +
                                                                            "d.Path as 'Bck_FilePath', " +
                                                                            "f.Name as 'Bck_FileName', " +
                                                                            "f.RID as 'Bck_File_RID', " +
                                                                            "d.RID as 'Bck_Directory_RID', "+
                                                                            "p.RID as 'Bck_Process_RID', " +
                                                                            "p.ProcessPath as 'Bck_Process_Path', " +
                                                                            "o.RID as 'Bck_Operations_RID'" +
                                                                            "from Operations o " +
                                                                            "inner join File f on o.BackupPathRID = f.RID "+ 
                                                                            "inner join Directory d on  f.DirRID = d.RID " +
                                                                            "left join Process p on o.ProcessRID = p.RID " +
                                                                            "left join LK_BackupReason l on o.BackupReason = l.RID;" +

                                                                        "CREATE VIEW ViewOriginalAndBackupFiles " +
                                                                      "AS select o.*, b.* FROM ViewAllOriginalFiles o " +
                                                                          "inner join (select * FROM ViewAllBackupFiles) as b " +
                                                                          "on o.BackupPathRID = b.BackupPathRId;" +

                                                                        "INSERT INTO SchemaVersion (Major, Minor, CreationDate) VALUES (" +
                                                                            SQLite.DB_SCHEMA_MAJOR_VERSION + "," +
                                                                            SQLite.DB_SCHEMA_MINOR_VERSION + ", " +
                                                                            Helpers.EpochConverter.ConvertDateTimeToLong(DateTime.Now) + ");" +
                                                                        // The default records for system internal procedures table
                                                                        "INSERT INTO SystemInternalProcedures (ProcedureID, ProcedureDesc, ProcedureLastTimeActivated, LastActivatedStatus) VALUES "+
                                                                            "(" + (int)Enumerations.SystemInternalProcedures.ConsistencyProcedure + ", \""+ 
                                                                            Enumerations.SystemInternalProcedures.ConsistencyProcedure +"\""+
                                                                            ", 0, " + (int)Enumerations.LastActivatedOutcome.NotActivated + ");" +
                                                                        "INSERT INTO SystemInternalProcedures (ProcedureID, ProcedureDesc, ProcedureLastTimeActivated, LastActivatedStatus) VALUES " +
                                                                            "(" + (int)Enumerations.SystemInternalProcedures.PurgeProcedure + ", \"" +
                                                                            Enumerations.SystemInternalProcedures.PurgeProcedure + "\"" +
                                                                            ", 0, " + (int)Enumerations.LastActivatedOutcome.NotActivated + ");" +
                                                                        "INSERT INTO SystemInternalProcedures (ProcedureID, ProcedureDesc, ProcedureLastTimeActivated, LastActivatedStatus) VALUES " +
                                                                            "(" + (int)Enumerations.SystemInternalProcedures.TelemetryProcedure + ", \"" + 
                                                                            Enumerations.SystemInternalProcedures.TelemetryProcedure + "\"" +
                                                                            ", 0, " + (int)Enumerations.LastActivatedOutcome.NotActivated + ");"+
                                                                        "INSERT INTO SystemInternalProcedures (ProcedureID, ProcedureDesc, ProcedureLastTimeActivated, LastActivatedStatus) VALUES " +
                                                                            "(" + (int)Enumerations.SystemInternalProcedures.ShellFoldersProcedure + ", \"" + 
                                                                            Enumerations.SystemInternalProcedures.ShellFoldersProcedure + "\"" +
                                                                            ", 0, " + (int)Enumerations.LastActivatedOutcome.NotActivated + ");"+


                                                                       "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonCreateOverwrite +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonCreateOverwrite + "\"" +
                                                                            ", \"Create operation which overwrites current file\");" +
                                                                            
                                                                        "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonWrite +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonWrite + "\"" +
                                                                            ", \"Write operation\");" +

                                                                        "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonWriteMapping +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonWriteMapping + "\"" +
                                                                            ", \"creates a mapping with a write permission\");" +

                                                                         "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonRenameSource +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonRenameSource + "\"" +
                                                                            ", \"rename of a monitored source file\");" +

                                                                          "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonRenameDestination +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonRenameDestination + "\"" +
                                                                            ", \"replacing a target monitored file\");" +

                                                                         "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonDelete +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonDelete + "\"" +
                                                                            ", \"file being deleted\");" +

                                                                        "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonDelete1 +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonDelete1 + "\"" +
                                                                            ", \"file being deleted, backup is done by file move\");" +

                                                                        "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonTruncate +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonTruncate + "\"" +
                                                                            ", \"end of file truncating the file\");" +

                                                                        "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonSkipDueSizeLimitation +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonSkipDueSizeLimitation+ "\"" +
                                                                            ", \"backup not done due to file size\");" +

                                                                        "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonSkipDueExemptProcess +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonSkipDueExemptProcess + "\"" +
                                                                            ", \"backup not done due to process is exempted\");" +

                                                                        "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonSkipDueInternalError +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonSkipDueInternalError + "\"" +
                                                                            ", \"backup not done due to internal error\");" +

                                                                        "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonMax +
                                                                            ", \"" + Enumerations.BackupReasons.BackupReasonMax + "\"" +
                                                                            ", \"\");" +

                                                                       "INSERT INTO LK_BackupReason (RID,Name,Description) VALUES (" + (int)Enumerations.BackupReasons.BackupReasonInvalid +
                                                                           ", \"" + Enumerations.BackupReasons.BackupReasonInvalid + "\"" +
                                                                           ", \"\");" +

                                                                        "CREATE INDEX IF NOT EXISTS Ind_FileName On File(Name);"+
                                                                        "CREATE INDEX IF NOT EXISTS Ind_DirPath On Directory(Path);"+
                                                                        "CREATE INDEX IF NOT EXISTS Ind_Process On Process(RID,ProcessPath,ProcessCreationTimeStamp);";
        }

        internal static class Buffer
        {
            /// <summary>
            /// {0} is a root, and one fixed folder name is appended after a single backslash, since
            /// "\\" in a regular C# string is one character. For example, {0}=D: gives D:\ followed
            /// by that folder name.
            /// </summary>
            internal const string BUFFER_DIRECTORY_FORMAT = "{0}\\SandBlastBackup";
            internal const string BUFFER_FILE_NAME = @"Log";
        }

        /// <summary>
        /// These are absolute locations on drive C: under ProgramData. Unlike
        /// LogConstants.ProgramData, they are not looked up from the environment, so they do not
        /// follow a ProgramData folder moved elsewhere.
        /// </summary>
        internal static class WeldeVelPaths
        {
            internal const string DB_STORE = @"C:\ProgramData\WeldeVel\DBStore";
            /// <summary>
            /// This path is spelled out in full rather than built from DB_STORE, so changing
            /// DB_STORE does not move it.
            /// </summary>
            internal const string EVENTS_FOLDER = @"C:\ProgramData\WeldeVel\DBStore\Events";
            internal const string GENERIC_FILES = @"C:\ProgramData\WeldeVel\Endpoint Security\TemplateFiles";
        }

        internal static class Defaults
        {
            /// <summary>
            /// 0 is also the activation time the schema script seeds into every
            /// SystemInternalProcedures row.
            /// </summary>
            internal const int TIME_EMPTY = 0;
            internal const string ROW_ID = "-1";
            internal const int MAX_PATH = 259;
            /// <summary>
            /// Prefixing an absolute path with \\?\ lets Win32 file APIs accept paths longer than
            /// MAX_PATH. The prefix also turns off their path normalization, so segments such as ..
            /// are not resolved.
            /// </summary>
            internal const string WIN32_EXTEND_MAX_PATH = @"\\?\";
        }

        internal static class General
        {
            /// <summary>
            /// A bare folder name to be combined with a chosen location, unlike
            /// DefaultLocationRestoreFolderName, which is a full path on drive C:.
            /// </summary>
            internal const string CustomeLocationRestoreFolderName = "RestoredFiles";
            internal const string DefaultLocationRestoreFolderName = @"C:\RestoredFiles";
            internal const string DefaultPublicSID = @"S-1-1-1";  
        }

        internal static class Javascript
        {
            /// <summary>
            /// Doubled braces become single literal braces under string.Format, and {0} is inserted
            /// at four spots. For example, {0} as a line break and {1} as {"a":1} give a function
            /// whose body declares var RestorationJSON = {"a":1}; and then returns that variable.
            /// </summary>
            internal const string GET_RESTORATION_JSON_FORMAT = "function getRestorationJSON(){0} {{ " +
                                                                "{0}var RestorationJSON ={0} " +
                                                                       "{1}; " +
                                                                "return RestorationJSON;" +
                                                                "{0} }} {0}";
        }

        internal static class Registry
        {
            /// <summary>
            /// This is a subkey path with no hive, so the root it opens under is chosen where it is
            /// used. InstallDir and LogTraceLevel are value names inside this key.
            /// </summary>
            internal const string EP_REG_KEY = @"WeldeVel\Endpoint Security";
            internal const string INSTALL_REG_KEY_NAME = "InstallDir";
            internal const string LogTraceLevelRegValue = "LogTraceLevel";
        }

        internal static class SQLite
        {
            /// <summary>
            /// Holds the file name only; the folder the database lives in is chosen where it is
            /// opened.
            /// </summary>
            internal const string SQLITE_DB_NAME = "BackupRestoration.db";
            /// <summary>
            /// SQLSchema's script writes this version pair into SchemaVersion when it creates a
            /// database, and GetLatestSchemaVersion reads the pair back as the text 1.11.
            /// </summary>
            internal const int DB_SCHEMA_MAJOR_VERSION = 1;
            internal const int DB_SCHEMA_MINOR_VERSION = 11;
        }
    }
}
