/*
 * Rewrites restore paths according to the enabled fix flags. Only the UNC fix is applied, turning
 * NT-style paths that UNCHelper marks for escaping into local paths.
 */
using BackupAndRestoration.DataLayer;
using BackupAndRestoration.Globals;
using EPNetUtils.Helper;

namespace BackupAndRestoration.Helpers
{
    public class FixRestorationFilesPath
    {
        private RestoreEnumerations.RestorationFilesPathsFix _fixType;
        private SqliteAccess _sql;

        public FixRestorationFilesPath(RestoreEnumerations.RestorationFilesPathsFix fixType, SqliteAccess sql)
        {
            _fixType = fixType;
            _sql = sql;
        }

        public bool Fix(string path, out string fixPath)
        {
            bool retVal = false;
            fixPath = null;
            // Without the flag, or for a path that needs no escaping, returns false with fixPath
            // null.
            if (_fixType.HasFlag(RestoreEnumerations.RestorationFilesPathsFix.UNCPath) && UNCHelper.IsNtPathToEscape(path))
                retVal |= FixUNC(path, out fixPath);

            return retVal;
        }


        private bool FixUNC(string path, out string fixPath)
        {
            string retVal = string.Empty;
            retVal = UNCHelper.NormalizeNtPathToLocalPath(path);
            // An empty normalization means there is no usable local form, and it is reported as
            // false.
            if (retVal != string.Empty)
            {
                fixPath = retVal;
                return true;
            }
            fixPath = null;
            return false;
        }

        private bool IsFileExistInDB(string path)
        {
            string fileName = System.IO.Path.GetFileName(path);
            string directory = PathHelper.GetDirectoryName(path);
            // Looks the file up by name and folder separately. PathHelper.GetDirectoryName splits
            // paths of any length.
            return _sql.Connection.ExecuteScalar<bool>(DataAccessConstants.SQLCommands.GetIsFileExistByFullPath, fileName, directory);
        }
    }
}
