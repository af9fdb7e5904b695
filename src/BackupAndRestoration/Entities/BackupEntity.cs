/*
 * Holds the metadata of one backed-up file: where the copy is stored, where it came from, why it
 * was taken and which process was involved. FileSize is read lazily from the copy on disk and
 * cached. ToString formats the main fields into one bracketed line.
 */
using System.IO;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Interfaces;

namespace BackupAndRestoration.Entities
{
    public class BackupEntity : IBackupEntity
    {
        public long FileSize
        {
            get
            {
                // A cached size above zero is returned without touching the disk. A size of zero
                // is looked up again on every read, so an empty or missing copy is rechecked each
                // time.
                if (_fileSize > 0)
                    return _fileSize;

                
                if (!string.IsNullOrEmpty(BackupFileName) &&
                    !string.IsNullOrEmpty(BackupPath))
                {
                    var fullPath = Path.Combine(BackupPath, BackupFileName);
                    // When BackupPath combined with BackupFileName does not exist, the size stays
                    // 0.
                    if(File.Exists(fullPath))
                    {
                        _fileSize = new FileInfo(fullPath).Length;
                    }
                }

                return _fileSize;
            }
        }

        public long BackupTimeStamp { get; set; }

        public string BackupDateTime { get; set; }

        public string BackupPath { get; set; }

        public string BackupFileName { get; set; }

        public string OriginalPath { get; set; }

        public string AlternatePath { get; set; }

        public string OriginalFileName { get; set; }

        public BackupEnumerations.CpbBackupReason BackupReason { get; set; }

        public string ProcessID { get; set; }

        public long ProcessCreationTimeStamp { get; set; }

        public string ProcessPath { get; set; }

        private long _fileSize;

        public override string ToString()
        {
            return string.Format("BackupFileName:[{0}], OriginalPath:[{1}], OriginalFileName:[{2}], BackupReason:[{3}], ProcessID:[{4}], ProcessCreationTimeStamp:[{5}], ProccessPath:[{6}]",
                BackupFileName, OriginalPath,OriginalFileName, BackupReason, ProcessID, ProcessCreationTimeStamp, ProcessPath);
        }
    }
}
