/*
 * Defines the enumerations shared by backup, restore, detection and maintenance code, plus one
 * helper that groups backup reasons. Several enums are flag sets whose combined members (Failed,
 * QuarantineAnyStatus, All, RankingAndSelf) are ORs of single bits, so tests against them need
 * bitwise checks rather than equality. ShellFolders pairs each bit with a ShellFoldersData
 * attribute, and ShellFoldersGroup reuses those bits to bundle a private folder with its public
 * one.
 */
namespace BackupAndRestoration.Globals
{
    public static class BackupEnumerations
    {
        /// <summary>
        /// Returns true only for the three reasons whose names mark a skipped backup. Every other
        /// value, including BackupReasonInvalid and BackupReasonMax, gives false.
        /// </summary>
        public static bool IsBackupSkipAndNotify(CpbBackupReason backupReason)
        {
            if (backupReason == CpbBackupReason.BackupReasonSkipDueSizeLimitation || 
                backupReason == CpbBackupReason.BackupReasonSkipDueExemptProcess ||
                backupReason == CpbBackupReason.BackupReasonSkipDueInternalError)
            {
                return true;
            }
            return false;
        }
        public enum SQLTable
        {
            Operations = 0,
            File,
            Directory,
            Process,
        }

        /// <summary>
        /// Int-backed, so values cast directly to and from numbers: Invalid is -1 and the rest
        /// count up from 0, e.g. Truncate is 7 and SkipDueSizeLimitation is 8. BackupReasonMax is
        /// 11, one past the last reason.
        /// </summary>
        public enum CpbBackupReason : int
        {
            BackupReasonInvalid = -1,
            BackupReasonCreateOverwrite = 0,
            BackupReasonWrite,
            BackupReasonWriteMapping,
            BackupReasonRenameSource,
            BackupReasonRenameDestination,
            BackupReasonDelete,
            BackupReasonDelete1,
            BackupReasonTruncate,
            BackupReasonSkipDueSizeLimitation,
            BackupReasonSkipDueExemptProcess,
            BackupReasonSkipDueInternalError,
            BackupReasonMax,
        };

        public enum TelemetryInformation
        {
            RestorationByIncident = 104201,
            BackupUpdate = 104202,
            BackupDBPurge = 104203,
        };
    }

    public static class RestoreEnumerations
    {
        public enum RestoreRequestType
        {
            Search = 0,
            Refresh,
            Recovery,
            RestoreByIncident,
            RestoreByAPID,
        }

        public enum RestoreRequestSource
        {
            UI,
            Blade,
        }

        [System.Flags]
        public enum RestorationFilesPathsFix
        {
            UNCPath = 1,
        }

        /// <summary>
        /// Failed ORs every error bit but leaves out Success and Symbolic, so (status &amp; Failed)
        /// != 0 detects any error. For example, Symbolic | SymbolicError = 96 matches Failed
        /// through bit 64, while Symbolic alone (32) does not.
        /// </summary>
        [System.Flags]
        public enum RestoreItemStatus
        {
            Success = 1,
            BackupFileNotFound = 2,
            NotFoundInDB = 4,
            NotBackedUpByPolicy = 8,
            GeneralError = 16,
            Symbolic = 32,
            SymbolicError = 64,
            Failed = BackupFileNotFound | NotFoundInDB | NotBackedUpByPolicy | GeneralError | SymbolicError,
        }

        public enum RestoreLocation
        {
            Custom = 0,
            Policy,
            Original,
            Symbolic,
            Network,
        }

        /// <summary>
        /// None is 0x1 rather than 0, so it is a real bit, and a value of 0 means no flag at all
        /// rather than None. QuarantineAnyStatus is 0x2 | 0x4 | 0x8 = 0xE and does not include
        /// None.
        /// </summary>
        [System.Flags]
        public enum RemediationStatus
        {
            None = 0x1,
            NeedQuarantine = 0x2,
            QuarantineFailed = 0x4,
            QuarantineInProgress = 0x8,
            QuarantineAnyStatus = NeedQuarantine | QuarantineFailed | QuarantineInProgress,
        }

        public enum DirectoryAccess
        {
            No = 0,
            Yes,
            RequiresImperonsation,
        }
    }

    public static class Enumerations
    {
        /// <summary>
        /// All is the OR of all eight bits, 0xFF (255). A new trigger bit is not covered by All
        /// unless it is also added there.
        /// </summary>
        [System.Flags]
        public enum TriggerType
        {
            ModifiedFilesPerMinute = 1,
            TotalModifiedFiles = 2,
            ModifiedDifferentFileTypes = 4,
            ModifiedSpecificFileType = 8,
            Ranking = 16,
            DummyPotFilesModified = 32,
            MBRDetection = 64,
            ModifiedSpecificFolders = 128,
            All =ModifiedFilesPerMinute | TotalModifiedFiles | ModifiedDifferentFileTypes | ModifiedSpecificFileType | Ranking | DummyPotFilesModified | MBRDetection | ModifiedSpecificFolders,
        }

        /// <summary>
        /// Explicit int values 0 to 4. This is not a flag set, so modes are compared by equality.
        /// </summary>
        public enum DetectionMode : int
        {
            Block = 0,
            Ask = 1,
            Note = 2,
            Off = 3,
            Silent = 4,
        }

        /// <summary>
        /// RankingAndSelf is 0x1 | 0x2 = 3, so a test with HasFlag(RankingAndSelf) needs both bits
        /// set.
        /// </summary>
        [System.Flags]
        public enum DetectionType
        {
            Ranking = 0x1,
            Self = 0x2,

            RankingAndSelf = Ranking | Self,
        }
        
        /// <summary>
        /// Members are lowercase, so ToString() yields the extension text without the dot, e.g.
        /// "docx" for 0 through "ico" for 16.
        /// </summary>
        public enum Extension
        {
            docx = 0,
            xlsx,
            pptx,
            jpg,
            png,
            bmp,
            gif,
            doc,
            xls,
            rtf,
            pdf,
            avi,
            mp4,
            mp3,
            wmv,
            txt,
            ico,
        }

        /// <summary>
        /// Each group is the OR of ShellFolders bits, e.g. Music = 0x01 | 0x80 = 0x81 and Documents
        /// = 0x08 | 0x400 = 0x408. Favorites, Desktop and Downloads equal their single bit. Others
        /// is -1, which as a mask has every bit set.
        /// </summary>
        public enum ShellFoldersGroup
        {
            Music = ShellFolders.MyMusic | ShellFolders.PublicMusic,
            Pictures = ShellFolders.MyPictures | ShellFolders.PublicPictures,
            Video = ShellFolders.MyVideo | ShellFolders.PublicVideos,
            Documents = ShellFolders.MyDocuments | ShellFolders.PublicDocuments,
            Favorites = ShellFolders.MyFavorites,
            Desktop = ShellFolders.MyDesktop,
            Downloads = ShellFolders.MyDownloads,

            Others = -1,
        }

        /// <summary>
        /// Each bit carries a ShellFoldersData attribute. The private folders give a name and a
        /// path template under C:\Users with a {0} format slot, while the public ones give an
        /// Environment.SpecialFolder value instead. Bits run from 0x01 to 0x400.
        /// </summary>
        [System.Flags]
        public enum ShellFolders
        {
            [Attributes.ShellFoldersData("My Music", @"C:\Users\{0}\Music")]
            MyMusic = 0x01,
            [Attributes.ShellFoldersData("My Pictures", @"C:\Users\{0}\Pictures")]
            MyPictures = 0x02,
            [Attributes.ShellFoldersData("My Video", @"C:\Users\{0}\Videos")]
            MyVideo = 0x04,
            [Attributes.ShellFoldersData("Personal", @"C:\Users\{0}\Documents")]
            MyDocuments = 0x08,
            [Attributes.ShellFoldersData("Favorites", @"C:\Users\{0}\Favorites")]
            MyFavorites = 0x10,
            [Attributes.ShellFoldersData("Desktop", @"C:\Users\{0}\Desktop")]
            MyDesktop = 0x20,
            /// <summary>
            /// Unlike the other private folders, Downloads is identified by a GUID string rather
            /// than a plain name.
            /// </summary>
            [Attributes.ShellFoldersData("{374DE290-123F-4565-9164-39C4925E467B}", @"C:\Users\{0}\Downloads")]
            MyDownloads = 0x40,
            [Attributes.ShellFoldersData(System.Environment.SpecialFolder.CommonMusic)]
            PublicMusic = 0x80,
            [Attributes.ShellFoldersData(System.Environment.SpecialFolder.CommonPictures)]
            PublicPictures = 0x100,
            [Attributes.ShellFoldersData(System.Environment.SpecialFolder.CommonVideos)]
            PublicVideos = 0x200,
            [Attributes.ShellFoldersData(System.Environment.SpecialFolder.CommonDocuments)]
            PublicDocuments = 0x400,
        }

        public enum ShellFolderType
        {
            Private = 0,
            Public,
        }
    }
}

namespace BackupAndRestoration.SystemInternalProcedures
{
    public static class MaintenanceEnumerations
    {
        public enum FileSizes
        {
            Bytes = 0,
            KB,
            MB,
            GB,
            TB,
        };

        public enum SystemInternalProcedures
        {
            ConsistencyProcedure = 0,
            PurgeProcedure,
            TelemetryProcedure,
            ShellFoldersProcedure,
        };

        /// <summary>
        /// Failed is 0, so an unset or default value of this type reads as Failed.
        /// </summary>
        public enum SystemInternalProcedureStatus
        {
            Failed = 0,
            Success = 1,
        }

        /// <summary>
        /// Maintenance tasks that the main service runs; None is what an unknown task name parses to
        /// </summary>
        public enum MaintenanceTasks
        {
            None = 0,
            PurgeBackupFolder,
            BackupConsistency,
            BackupStatisticsTelemetry,
        }

        public enum ActionMode
        {
            Off = 0,
            Silent,
            On,
        }

        /// <summary>
        /// Idle is 0, so a default IdleState reads as Idle rather than Unknown.
        /// </summary>
        public enum IdleState
        {
            Idle = 0,
            Busy,
            Critical,
            Unknown,
        }

        /// <summary>
        /// Succeeded is 0, so a default MaintenanceResult reads as Succeeded.
        /// </summary>
        public enum MaintenanceResult
        {
            Succeeded = 0,
            Failed,
            NotRequired,
            NotUrgent,
        }
    }
}
