/*
 * Defines the shared shape of restore requests and four concrete kinds: recovery, refresh, restore
 * by incident and search. Each kind fixes its request type and sets a default source in its
 * constructor. BaseRequestEntity keeps a correlation id and two location strings whose setters
 * expand environment variables, keeping the raw value if expansion throws. RestoreLocation chooses
 * custom, policy or original on its first read and caches that choice. Later changes to
 * CustomRestoreLocation or the policy therefore do not alter it unless the property is set
 * directly.
 */
using System;

namespace BackupAndRestoration.Entities.RestorationRequests
{
    using BackupAndRestoration.Globals;
    using Interfaces;
    using BackupAndRestoration.Policy;
    using System.IO;

    public abstract class BaseRequestEntity : IBaseRestoreRequest
    {
        /// <summary>
        /// Each subclass overrides this with its own auto-property, so the stored value lives in
        /// the derived class.
        /// </summary>
        public abstract RestoreEnumerations.RestoreRequestSource RequestSource { get; set; }
        public abstract RestoreEnumerations.RestoreRequestType RequestType { get; }
        public string CorrelationId { get; set; }
        /// <summary>
        /// The initializer bypasses the DefaultRestoreLocation setter, so this starting value is
        /// never run through expansion.
        /// </summary>
        private string _defaultRestoreLocation = @"C:\RestoredFiles";
        public string CustomRestoreLocation
        {
            get { return _customRestoreLocation; }
            set
            {
                // The raw value is stored first, so null or empty is kept exactly as given and no
                // expansion is attempted.
                _customRestoreLocation = value;
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        //expand environment variables
                        _customRestoreLocation = BackupAndRestoration.Helpers.EnvironmentVariables.Instance.ExpandEnvironmentVariables(value, false);

                        //write log if str is changed
                        if (!_customRestoreLocation.Equals(value, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // A difference in letter case alone does not trigger this log line,
                            // because the comparison ignores case.
                            BackupAndRestoration.Helpers.Logging.Logger.Instance.WriteLog(GetType(), EPNetUtils.Core.LogLevel.Debug, "CustomRestoreLocation changed from '{0}' to '{1}'", value, _customRestoreLocation);
                        }
                    }
                    catch
                    {
                        // If expansion throws, the unexpanded value is kept and the assignment
                        // still succeeds.
                        _customRestoreLocation = value;
                    }
                }

            }
        }

        public string DefaultRestoreLocation
        {
            get { return _defaultRestoreLocation; }
            set
            {
                _defaultRestoreLocation = value;

                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        //expand environment variables
                        _defaultRestoreLocation = BackupAndRestoration.Helpers.EnvironmentVariables.Instance.ExpandEnvironmentVariables(value, false);

                        //write log if str is changed
                        if (!_defaultRestoreLocation.Equals(value, StringComparison.CurrentCultureIgnoreCase))
                        {
                            BackupAndRestoration.Helpers.Logging.Logger.Instance.WriteLog(GetType(), EPNetUtils.Core.LogLevel.Debug, "CustomRestoreLocation changed from '{0}' to '{1}'", value, _defaultRestoreLocation);
                        }
                    }
                    catch
                    {
                        _defaultRestoreLocation = value;
                    }
                }

            }
        }

        private string _customRestoreLocation;
        /// <summary>
        /// Stays null until RestoreLocation is first read or explicitly set. Once filled, it is
        /// returned unchanged on every later read.
        /// </summary>
        private RestoreEnumerations.RestoreLocation? _restoreLocation;

        public virtual RestoreEnumerations.RestoreLocation RestoreLocation
        {
            get
            {
                if (_restoreLocation.HasValue)
                    return _restoreLocation.Value;

                // Candidates are tried in the order custom, policy, original. A candidate wins
                // when CheckPathDirectory finds or creates its directory, so reading this property
                // can create directories on disk.
                if (CheckPathDirectory(this.CustomRestoreLocation))
                {
                    _restoreLocation = RestoreEnumerations.RestoreLocation.Custom;
                    return _restoreLocation.Value;
                }

                // The policy location is read from the BackupAndRestorationPolicy singleton only
                // when no usable custom location exists.
                if (CheckPathDirectory(BackupAndRestorationPolicy.Instance.RestorationLocation))
                {
                    _restoreLocation = RestoreEnumerations.RestoreLocation.Policy;
                    return _restoreLocation.Value;
                }
                // Original is the fallback when neither directory is usable, and it needs no
                // directory check.
                _restoreLocation = RestoreEnumerations.RestoreLocation.Original;
                return _restoreLocation.Value;
            }
            // An explicit set overrides the computed choice for all later reads.
            set { _restoreLocation = value; }
        }

        public bool RestoreAllVersions { get; set; }

        /// <summary>
        /// Chains to the two-argument constructor with a null custom location, so RestoreLocation
        /// skips the custom candidate unless one is assigned later.
        /// </summary>
        public BaseRequestEntity(string correlation_id)
            : this(correlation_id, null)
        {

        }

        public BaseRequestEntity(string correlation_id, string customRestoreLocation)
        {
            CorrelationId = correlation_id;
            // Assigned through the property so the value gets environment-variable expansion.
            CustomRestoreLocation = customRestoreLocation;
            RestoreAllVersions = false;


        }

        /// <summary>
        /// Returns false for null or empty, and true when the directory already exists. Otherwise
        /// it tries to create the directory and returns whether that worked. For example, a path on
        /// a drive that does not exist makes CreateDirectory throw, so the result is false.
        /// </summary>
        protected bool CheckPathDirectory(string path)
        {
            var ret = true;
            // ret is still true at this point, so this returns false.
            if (string.IsNullOrEmpty(path))
                return !ret;

            if (Directory.Exists(path))
                return ret;

            try
            {
                Directory.CreateDirectory(path);
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }
    }

    /// <summary>
    /// Carries the identifiers to recover in RecoveryRIDs, which stays null until assigned.
    /// </summary>
    public class RecoveryRequestEntity : BaseRequestEntity
    {
        public override RestoreEnumerations.RestoreRequestSource RequestSource { get; set; }
        public override RestoreEnumerations.RestoreRequestType RequestType { get { return RestoreEnumerations.RestoreRequestType.Recovery; } }


        public string[] RecoveryRIDs { get; set; }

        public RecoveryRequestEntity(string correlation_id) : base(correlation_id)
        {
            RequestSource = RestoreEnumerations.RestoreRequestSource.UI;
        }
    }

    /// <summary>
    /// Adds no data of its own; only its request type and UI source distinguish it from the base.
    /// </summary>
    public class RefreshRequestEntity : BaseRequestEntity
    {
        public override RestoreEnumerations.RestoreRequestSource RequestSource { get; set; }
        public override RestoreEnumerations.RestoreRequestType RequestType { get { return RestoreEnumerations.RestoreRequestType.Refresh; } }

        public RefreshRequestEntity(string correlation_id) : base(correlation_id)
        {
            RequestSource = RestoreEnumerations.RestoreRequestSource.UI;
        }
    }

    /// <summary>
    /// Maps to RestoreByIncident and, unlike the other request kinds in this file, defaults its
    /// source to Blade.
    /// </summary>
    public class RestoreRequestEntity : BaseRequestEntity
    {
        public override RestoreEnumerations.RestoreRequestSource RequestSource { get; set; }
        public override RestoreEnumerations.RestoreRequestType RequestType { get { return RestoreEnumerations.RestoreRequestType.RestoreByIncident; } }

        public RestoreRequestEntity(string correlation_id) : base(correlation_id)
        {
            RequestSource = RestoreEnumerations.RestoreRequestSource.Blade;
        }
    }

    /// <summary>
    /// Adds no data of its own; its type is Search and its default source is UI.
    /// </summary>
    public class SearchRequestEntity : BaseRequestEntity
    {
        public override RestoreEnumerations.RestoreRequestSource RequestSource { get; set; }
        public override RestoreEnumerations.RestoreRequestType RequestType { get { return RestoreEnumerations.RestoreRequestType.Search; } }

        public SearchRequestEntity(string correlation_id) : base(correlation_id)
        {
            RequestSource = RestoreEnumerations.RestoreRequestSource.UI;
        }
    }
}
