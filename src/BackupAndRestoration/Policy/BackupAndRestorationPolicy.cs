using BackupAndRestoration.Helpers.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BackupAndRestoration.Policy
{
    #region BackupAndRestorationPolicy
    /// <summary>
    /// Process-wide singleton holding the current policy values. SetPolicyChange notifies
    /// subscribers after the values are updated.
    /// </summary>
    public class BackupAndRestorationPolicy
    {
        #region Private Members
        /// <summary>
        /// volatile so the unlocked first check in Instance never sees a reference to an object
        /// whose constructor has not finished.
        /// </summary>
        private static volatile BackupAndRestorationPolicy _self;
        private static object _sync = new object(); 
        #endregion

        #region Public Delegates
        public delegate void PolicyChanged();
        public event PolicyChanged PolicyChangedEvent; 
        #endregion

        #region Ctor
        /// <summary>
        /// A failure in SetDefaultValues is logged, not thrown. Instance therefore always returns
        /// an object, which may then hold only some of the defaults.
        /// </summary>
        private BackupAndRestorationPolicy()
        {
            //Define default
            try
            {
                SetDefaultValues();
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat(this.GetType(), string.Format("BackupAndRestorationPolicy, SetDefaultValues is failed, error [{0}]", ex.ToString()));
            }
        }
        #endregion

        #region Instance Implementation
        public static BackupAndRestorationPolicy Instance
        {
            get
            {
                // Double-checked locking. The outer check skips the lock once the instance exists;
                // the inner check stops two threads that both passed the outer check from each
                // constructing one.
                if (_self == null)
                {
                    System.Threading.Monitor.Enter(_sync);

                    try
                    {
                        if (_self == null)
                        {
                            _self = new BackupAndRestorationPolicy();
                        }
                    }

                    finally
                    {
                        System.Threading.Monitor.Exit(_sync);
                    }
                }

                return _self;
            }
        }
        #endregion

        #region Public Members
        public bool AntiRansomewareEnabled
        {
            get;
            set;
        }

        public double BackupDiskSpaceUsageGB
        {
            get;
            set;
        }

        public bool SilentModeEnabled
        {
            get;
            set;
        }

        public int BackupTimeIntervalMinutes
        {
            get;
            set;
        }

        public string RestorationLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults use an OrdinalIgnoreCase dictionary, so extension lookups ignore case. A
        /// dictionary assigned through the setter brings its own comparer.
        /// </summary>
        public Dictionary<string, BackupFileTypeAttributes> BackupFileTypeExtensions
        {
            get;
            set;
        }

        /// <summary>
        /// List of Exclusions based on process attributes that locked for encryption detections in BAR driver
        /// </summary>
        public List<Exclusion> BackupProcessExclusions;

        /// <summary>
        /// List of Excluded Folders from backup by policy that locked for backup in BAR driver
        /// </summary>
        public List<FolderExclusion> BackupFolderExclusions;

        /// <summary>
        /// Interval for the purge task, in minutes.
        /// </summary>
        public int PurgeTimeIntervalMinutes
        {
            get;
            set;
        }

        public int ConsistencyTimeIntervalMinutes
        {
            get;
            set;
        }

        public int PurgeOldFilesInDBMinutes
        {
            get;
            set;
        }

        /// <summary>
        /// Minimal percent that should be cleaned from back up folder if threshold reached (BackupDiskSpaceUsageGB)
        /// </summary>
        public int PurgeClearPercent
        {
            get;
            set;
        }

        public void SetPolicyChange()
        {
            //Alert all subscribers
            if (PolicyChangedEvent != null)
            {
                try
                {
                    Logger.Instance.WriteLog(this.GetType(), EPNetUtils.Core.LogLevel.Verbose, "PolicyChangedEvent is call");
                    // Invoked on the caller's thread. If a subscriber throws, the remaining
                    // subscribers are not called; the exception is logged and not rethrown.
                    PolicyChangedEvent();
                }
                catch (Exception ex)
                {
                    Logger.Instance.ErrorFormat(this.GetType(), "PolicyChangedEvent is failed", ex);
                }
            }
        }
        #endregion

        #region Private Methods
        private void SetDefaultValues()
        {
            AntiRansomewareEnabled = false;
            BackupDiskSpaceUsageGB = 1.0;
            BackupTimeIntervalMinutes = 60; //1H
            // null means no policy restore location. The Policy branch of
            // RecoveryProvider.GetRestorePathByLocation builds its path from this value.
            RestorationLocation = null;
            PurgeTimeIntervalMinutes = 30; //Every half an hour
            // Equals 120.
            ConsistencyTimeIntervalMinutes = (int)TimeSpan.FromMinutes(120).TotalMinutes; //Every two hours
            PurgeOldFilesInDBMinutes = 60; //Every one hour
            // Per the property's summary, with the default 1.0 GB limit a purge clears at least
            // 20%, about 0.2 GB.
            PurgeClearPercent = 20; //Minimal percent between every purge
            BackupFileTypeExtensions = new Dictionary<string, BackupFileTypeAttributes>(StringComparer.OrdinalIgnoreCase);
            BackupProcessExclusions = new List<Policy.Exclusion>();
            BackupFolderExclusions = new List<Policy.FolderExclusion>();
        }
        #endregion

    }
    #endregion

    #region BackupAndRestorationPolicy Helper Classes

    /// <summary>
    /// Class that describes for specific file type specific backup attributes from policy
    /// </summary>
    public class BackupFileTypeAttributes
    {

        /// <summary>
        /// maxSizeMB is in megabytes; a 5 MB limit is passed as 5.
        /// </summary>
        public BackupFileTypeAttributes(long maxSizeMB, bool ignoreAssociatedApps)
        {
            MaxSizeMB = maxSizeMB;
            IgnoreAssociatedApps = ignoreAssociatedApps;
        }

        /// <summary>
        /// Maximum File size for this file type that should be back up by policy
        /// </summary>
        public long MaxSizeMB
        {
            get;private set;
        }

        /// <summary>
        /// associated files read from PE header
        /// </summary>
        public bool IgnoreAssociatedApps
        {
            get;private set;
        }

    }

    /// <summary>
    /// Descripe local process that will be skipping for encryption behavior procedure
    /// </summary>
    public class Exclusion
    {
        public Exclusion(string fileName, string originalFileName, string mD5, string signer)
        {
            this.FileName = fileName;
            this.OriginalFileName = originalFileName;
            this.MD5 = mD5;
            this.Signer = signer;
        }

        public string FileName { get; private set; }
        public string OriginalFileName { get; private set; }
        public string MD5 { get; private set; }
        public string Signer { get; private set; }
    }

    /// <summary>
    /// Class that describes file location that should be skipping for backup procedure
    /// </summary>
    public class FolderExclusion
    {
        #region Constructor
        public FolderExclusion(string path, bool recursive)
        {
            this.Path = path; this.Recursive = recursive;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// Folder path that should be excluded
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Should be excluded sub folders
        /// </summary>
        public bool Recursive { get; private set; } 
        #endregion
    } 
    #endregion
}
