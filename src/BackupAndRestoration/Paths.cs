using BackupAndRestoration.Helpers;

namespace BackupAndRestoration
{
    #region Paths
    /// <summary>
    /// Folders of the agent's installation that hold the component's dependencies (read from the registry)
    /// </summary>
    internal static class Paths
    {
        /// <summary>
        /// Both keys are read through RegistriesHelper on every property access, so a registry
        /// change shows on the next read.
        /// </summary>
        private const string EndpointSecurityRegistryKey = @"WeldeVel\Endpoint Security";
        private const string TPCommonRegistryKey = @"WeldeVel\Endpoint Security\TPCommon";
        private const string InstallDirValueName = "InstallDir";

        /// <summary>
        /// Endpoint Security installation folder, it holds Newtonsoft.Json
        /// </summary>
        public static string JsonNetLibraryPath
        {
            get { return RegistriesHelper.ReadSoftwareRegistryKeyValue(EndpointSecurityRegistryKey, InstallDirValueName); }
        }

        /// <summary>
        /// Third party common folder
        /// </summary>
        public static string TPCommonDirectory
        {
            get { return RegistriesHelper.ReadSoftwareRegistryKeyValue(TPCommonRegistryKey, InstallDirValueName); }
        }

        /// <summary>
        /// The SQLite library is one of the third party common libraries
        /// </summary>
        public static string SQLiteLibraryPath
        {
            // Same folder as TPCommonDirectory, since SQLite is kept among the third party common
            // libraries.
            get { return TPCommonDirectory; }
        }
    }
    #endregion
}
