/*
 * Translates between the text records the driver sends and BackupEntity objects. A buffer holds
 * records split by newline (or the record separators given), and each record is a row of
 * tab-separated columns laid out as in ColumnIndex. Convert(string) lazily parses each record into
 * an entity. Convert(long, ...) builds one record string in the same column order. The instance
 * keeps only the separators, so one converter can be reused for any number of buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Extensions;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Helpers.Logging;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;

namespace BackupAndRestoration.Converters
{
    public class BufferConverter : IDisposable
    {
        /// <summary>
        /// Zero-based column positions within one record; a record may carry fewer columns, in
        /// which case the later fields are left unset.
        /// </summary>
        private enum ColumnIndex
        {
            BackupTimeStamp = 0,
            BackupDateTime = 1,
            BackupFileName = 2,
            OriginalPath = 3,
            BackupReason = 4,
            ProcessID = 5,
            ProcessCreationTimeStamp = 6,
            ProcessPath = 7
        }

        /// <summary>
        /// Separators handed to string.Split, where any entry of an array counts as a separator.
        /// </summary>
        private string[] _separatorRecords;
        private string[] _separatorColumns;

        private const string SEPARATOR_COLUMNS = "\t";
        private const string SEPARATOR_RECORDS = "\n";

        /// <summary>
        /// Defaults to one record per newline and one column per tab, the same tab the record
        /// builder below writes.
        /// </summary>
        public BufferConverter()
            : this(new[] {SEPARATOR_RECORDS}, new[] {SEPARATOR_COLUMNS})
        {
        }

        public BufferConverter(string[] separatorRecords, string[] separatorColumns)
        {
            _separatorRecords = separatorRecords;
            _separatorColumns = separatorColumns;
        }

        /// <summary>
        /// The Convert method converts the file data sent from the driver into the Entity 
        /// </summary>
        /// <param name="s"></param>
        /// <returns>BackupEntity containing all the data sent from the driver</returns>
        public IEnumerable<BackupEntity> Convert(string s)
        {
            // Convert is an iterator, so nothing runs until the result is enumerated; a null or
            // empty buffer yields an empty sequence.
            if (string.IsNullOrEmpty(s))
            {
                yield break;
            }

            // Empty records, such as the one after a trailing newline, are dropped, while the
            // column split below keeps empty entries so each value stays at its ColumnIndex
            // position.
            var data = s.Split(_separatorRecords, StringSplitOptions.RemoveEmptyEntries);

            foreach (var item in data)
            {
                var res = item.Split(_separatorColumns, StringSplitOptions.None);

                var entity = new BackupEntity();
                try
                {
                    // Each field is read only when the record is long enough to contain it; e.g. a
                    // record of 3 columns fills the timestamp, date text and backup file name and
                    // leaves the rest at their defaults.
                    int colNum = res.Length;

                    long ts;
                    // A timestamp that is not a valid long is skipped, leaving the entity's
                    // default value.
                    if (colNum > (int)ColumnIndex.BackupTimeStamp && long.TryParse(res[(int)ColumnIndex.BackupTimeStamp], out ts))
                    {
                        entity.BackupTimeStamp = ts;
                    }
                    if (colNum > (int)ColumnIndex.BackupDateTime && res[(int)ColumnIndex.BackupDateTime] != null)
                    {
                        entity.BackupDateTime = res[(int)ColumnIndex.BackupDateTime];
                    }

                    if (colNum > (int)ColumnIndex.BackupFileName && res[(int)ColumnIndex.BackupFileName] != null)
                    {
                        entity.BackupFileName = res[(int)ColumnIndex.BackupFileName];
                    }

                    
                    if (colNum > (int)ColumnIndex.OriginalPath && res[(int)ColumnIndex.OriginalPath] != null)
                    {
                        string driveLetter = null;
                        // The directory part of the original path is converted twice: once with
                        // its volume replaced by a drive letter for OriginalPath, once normalized
                        // to a local path for AlternatePath; the file name is stored separately.
                        entity.OriginalPath = DriverInfoHelper.ReplaceVolumeWithLtrDriver(res[(int)ColumnIndex.OriginalPath].GetDirectoryName(), out driveLetter);
                        entity.AlternatePath = UNCHelper.NormalizeNtPathToLocalPath(res[(int)ColumnIndex.OriginalPath].GetDirectoryName());

                        entity.OriginalFileName = res[(int)ColumnIndex.OriginalPath].GetFileName();

                        // BackupPath is set only when a drive letter was resolved, and then points
                        // to a fixed folder at the root of that drive.
                        if (driveLetter != null)
                        {
                            entity.BackupPath = string.Format(@"{0}\SandBlastBackup", driveLetter);
                        }
                    }
                    
                    BackupEnumerations.CpbBackupReason br;
                    // Enum.TryParse accepts a member name or its number, so the numeric reason
                    // written by the builder below parses back; unparsable text leaves
                    // BackupReason at its default.
                    if (colNum > (int)ColumnIndex.BackupReason && Enum.TryParse<BackupEnumerations.CpbBackupReason>(res[(int)ColumnIndex.BackupReason], out br))
                    {
                        entity.BackupReason = br;
                    }

                    if (colNum > (int)ColumnIndex.ProcessID)
                    {
                        entity.ProcessID = res[(int)ColumnIndex.ProcessID];
                    }

                    long pcts;
                    if (colNum > (int)ColumnIndex.ProcessCreationTimeStamp && long.TryParse(res[(int)ColumnIndex.ProcessCreationTimeStamp], out pcts))
                    {
                        entity.ProcessCreationTimeStamp = pcts;
                    }

                    if (colNum > (int)ColumnIndex.ProcessPath && res[(int)ColumnIndex.ProcessPath] != null)
                    {
                        entity.ProcessPath = res[(int)ColumnIndex.ProcessPath];
                    }

                    Logger.Instance.WriteLog(this.GetType(), LogLevel.DO_DEBUG, "Convert buffer is called, record: {0}", entity.ToString());
                }
                catch (Exception e)
                {
                    // A failure in one record logs the whole buffer and yields null for that
                    // record instead of ending the sequence, so callers must expect null elements.
                    Logger.Instance.ErrorFormat(this.GetType(), "Error occurred in Convert method, Original buffer: {0},  Exception: {1}", s, e.ToString());
                    entity = null;
                }
                yield return entity;
            }
        }

        /// <summary>
        /// Builds one record in ColumnIndex order: timestamp, its date-time text from
        /// EpochConverter, backup name, original name, reason number, process id, creation time and
        /// process path. Columns are always joined by a tab, whatever separators the constructor
        /// received, and no record separator is appended.
        /// </summary>
        public string Convert(long processId, int backupReason, string backupName, string originalName, string processPath, long backupTime, long processCreationTime)
        {
            return String.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}"
                                                            , SEPARATOR_COLUMNS                                                            
                                                            , backupTime 
                                                            , EpochConverter.ConvertLongToDateTime(backupTime)
                                                            , backupName
                                                            , originalName
                                                            , backupReason
                                                            , processId
                                                            , processCreationTime
                                                            , processPath);
        }

        /// <summary>
        /// Holds no disposable resources, so Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
