using System.IO;
using BackupAndRestoration.Extensions;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Policy;
using BackupAndRestoration.Helpers;
using Newtonsoft.Json;

namespace BackupAndRestoration.Entities
{
 

    /// <summary>
    /// One file's restore record. The JsonIgnore members are left out when the record is serialized
    /// with Json.NET.
    /// </summary>
    public class RestorationEntity
    {
        private RestoreEnumerations.RestoreItemStatus _restoreStatus;
        
     
        /// <summary>
        /// Without an id, OperationRID is "-1", the same value the NotFoundInDB status sets.
        /// </summary>
        public RestorationEntity()
            : this("-1")
        {
        }
        
        public RestorationEntity(string id)
        {
            OperationRID = id;
            OriginalPath = string.Empty;
            BackupPath = string.Empty;
            RestoreDestination = string.Empty;
            ResultDescription = string.Empty;
            RemediationStatus = RestoreEnumerations.RemediationStatus.None;
            AlternatePath = string.Empty;
        }

        public string OperationRID { get; set; }
        public string OriginalPath { get; set; }
        public long BackupTime { get; set; }
        public string BackupPath { get; set; }
        public bool IsRecommended { get; set; }
        public bool IsPathFixByUserMode { get; set; }
        public string PathBeforeFixInUserMode { get; set; }
        public string RestoreDestination { get; set; }
        public long RestoreTime { get; set; }
        public string ResultDescription { get; set; }
        /// <summary>
        /// True only for exactly Success; a combined value such as BackupFileNotFound | Success
        /// does not count.
        /// </summary>
        public bool IsRestore { get { return RestoreStatus == RestoreEnumerations.RestoreItemStatus.Success; } }
        [JsonIgnore]
        public RestoreEnumerations.RestoreLocation RequestLocation { get; set; }
        [JsonIgnore]
        public RestoreEnumerations.RestoreLocation ActualRestoreLocation { get; set; }
        public BackupEnumerations.CpbBackupReason BackupReason { get; set; }
        [JsonIgnore]
        public string AlternatePath { get; set; }
        [JsonIgnore]
        public RestoreEnumerations.RemediationStatus RemediationStatus { get; set; }

        public RestoreEnumerations.RestoreItemStatus RestoreStatus
        {
            get
            {
                return _restoreStatus;
            }
            // Setting the status rewrites related fields. Set it before adjusting OperationRID,
            // BackupTime, RestoreTime or ResultDescription, or those values get overwritten.
            // Unlisted statuses and BackupFileNotFound | Success keep ResultDescription.
            set
            {
                _restoreStatus = value;

                switch (_restoreStatus)
                {
                    case RestoreEnumerations.RestoreItemStatus.NotFoundInDB:
                        OperationRID = "-1";
                        BackupTime = 0;
                        RestoreTime = 0;
                        ResultDescription = @"File not found";
                        break;

                    // ResultDescription is kept here, so a reason already written by
                    // IsNotBackedUpByPolicy survives.
                    case RestoreEnumerations.RestoreItemStatus.NotBackedUpByPolicy:
                        BackupTime = 0;
                        RestoreTime = 0;
                        break;

                    case RestoreEnumerations.RestoreItemStatus.BackupFileNotFound:
                        ResultDescription = string.Format(@"File not found in file system (may already deleted or not backed up)");
                        break;

                    case RestoreEnumerations.RestoreItemStatus.GeneralError:
                    case RestoreEnumerations.RestoreItemStatus.Failed:
                        ResultDescription = string.Format(@"File not restored due to internal failure");
                        break;

                    case RestoreEnumerations.RestoreItemStatus.Success:
                        ResultDescription = string.Format(@"File successfully restored");
                        break;
                    case RestoreEnumerations.RestoreItemStatus.SymbolicError:
                        ResultDescription = string.Format(@"File not restored to request location (restore path and deafult dir is linked via symbolic)");
                        break;
                    case RestoreEnumerations.RestoreItemStatus.BackupFileNotFound | RestoreEnumerations.RestoreItemStatus.Success:
                        break;
                    case RestoreEnumerations.RestoreItemStatus.Symbolic:
                        ResultDescription = string.Format(@"File restored to alternate location");
                        break;
                }

            }
        }

        /// <summary>
        /// Get the status from policy
        /// </summary>
        public bool IsNotBackedUpByPolicy
        {
            get
            {
                // Reading this property overwrites ResultDescription whenever it returns true.
                // Checks run in order: backup reason, then extension, then folder exclusion, and
                // the first match wins.
                if (BackupEnumerations.IsBackupSkipAndNotify(BackupReason))
                {
                    this.ResultDescription = string.Format(@"File not backed up by policy ({0})", BackupReason);
                    return true;
                }

                // Without an OriginalPath the file is reported as backed up, because the extension
                // and folder checks need a path.
                if (string.IsNullOrEmpty(OriginalPath))
                    return false;
                var fileExtension = OriginalPath.GetFileExtension();
                var directory = PathHelper.GetDirectoryName(OriginalPath);

                if (!BackupAndRestorationPolicy.Instance.BackupFileTypeExtensions.ContainsKey(fileExtension))
                {
                    ResultDescription = string.Format(@"File not backed up by policy ({0})", "BackupReasonSkipDueTypeExtensions");
                    return true;
                }

                // This is a case-insensitive prefix match, so an exclusion for C:\Data also
                // excludes C:\Data2.
                FolderExclusion folderExclusion = BackupAndRestorationPolicy.Instance.BackupFolderExclusions.Find(item => directory.StartsWith(item.Path, System.StringComparison.CurrentCultureIgnoreCase));
                if (folderExclusion != null)
                {
                    ResultDescription = string.Format(@"File not backed up by policy ({0})", "BackupReasonSkipDueFolderExclusions");
                    return true;
                }

                return false;
            }
           
        }
    }
}
