/*
 * Creates and deletes folders for the backup code. Creation sends paths of 259 characters or more
 * through the native long-path helper and shorter ones through System.IO, optionally setting
 * attributes and reporting the topmost folder it had to make. Creation failures are logged and
 * returned as false along with the exception. Deletion first asks FileSecurityHelper whether the
 * folder is writable, impersonates the session user when told to, and refuses folders that still
 * hold visible files.
 */
using BackupAndRestoration.Helpers.Logging;
using System;
using System.IO;
using BackupAndRestoration.Helpers.Win32;
using EPNetUtils.Helper;
using System.Linq;


namespace BackupAndRestoration.Helpers
{
    public class DirectoryHelper
    {
        /// <summary>
        /// Log source for CreateDirectory failures.
        /// </summary>
        private static readonly Type _source = typeof(DirectoryHelper);

        /// <summary>
        /// Create Directory.
        /// </summary>
        public static bool CreateDirectory(string dirPath)
        {
            string rootDirectoryNotExist = string.Empty;
            Exception error;
            // The short overloads pass a scratch string and discard the root-folder result.
            return CreateDirectory(dirPath, ref rootDirectoryNotExist, null, out error);
        }

        /// <summary>
        /// Create directory + return nullable error exception + create directory with attributes
        /// getting nullable FileAttributes as parameter.
        /// </summary>
        public static bool CreateDirectory(string dirPath, FileAttributes? attributes, out Exception error)
        {
            string rootDirectoryNotExist = string.Empty;
            return CreateDirectory(dirPath, ref rootDirectoryNotExist, attributes, out error);
        }

        /// <summary>
        /// Create Directory
        /// </summary>
        public static bool CreateDirectory(string dirPath, ref string rootDirectoryNotExist, FileAttributes? attributes, out Exception error)
        {
            /*First, reset the OUT parameter*/
            error = null;

            bool retVal = true;
            // Null or empty paths fail without logging and leave error null.
            if (string.IsNullOrEmpty(dirPath))
                return false;

            try
            {
                // Long paths skip the existence check and the root and attribute handling. The
                // native helper creates each missing segment itself.
                if (PathHelper.IsPassMaxPath(dirPath))
                    Win32.Directory.Create(dirPath);
                else
                {
                    // An existing folder is left untouched and still counts as success, with the
                    // root result unchanged.
                    if (!Win32.Directory.Exists(dirPath))
                    {
                        // Captured before creating, since afterwards every level exists. For
                        // example, with only C:\a present, C:\a\b\c records C:\a\b, so a caller
                        // can remove everything that was added.
                        rootDirectoryNotExist = PathHelper.GetRootDirectoryNotExist(dirPath);

                        var directoryInfo = System.IO.Directory.CreateDirectory(dirPath);

                        // Attributes go only on the final folder, not on parents created along the
                        // way.
                        if (attributes != null)
                            directoryInfo.Attributes = attributes.Value;

                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
                Logger.Instance.ErrorFormat(_source, string.Format("Unable to Create Directory '{0}'", dirPath),
                                            ex);
                retVal = false;
            }

            return retVal;
        }


        /// <summary>
        /// Returns true only when the forced delete ran. A denied access check returns false with
        /// the exception the check produced, and includeRoot goes straight to the library delete.
        /// </summary>
        public static bool TryDeleteDirectory(string dir, out Exception exception, out bool useImpersonation, bool includeRoot)
        {
            uint userSessionId;
            string userAccount;
            bool deleted = false;
            ImpersonatorHelper helper = null;
            useImpersonation = false;
            try
            {
                /*Check if folder is writeable before deleting the folder*/
                AccessControlTypeResult writeAccessFolderResult =
                    FileSecurityHelper.HasWriteAccessToFolder(dir,
                                                              out useImpersonation,
                                                              out userAccount,
                                                              out userSessionId,
                                                              out exception);
                if (writeAccessFolderResult == AccessControlTypeResult.AllowAccess || writeAccessFolderResult == AccessControlTypeResult.ConditionalAllowAccess)
                {
                    // Impersonation uses the session reported by the access check and is undone in
                    // finally, also on the early return below.
                    if (useImpersonation)
                    {
                        helper = ImpersonatorHelper.Impersonate(userSessionId);
                    }
                    var files = EPNetUtils.Helper.DirectoryHelper.ListFiles(dir, "*.*", SearchOption.TopDirectoryOnly, false);
                    // Only the top level is checked. Hidden files don't block deletion, but any
                    // visible file aborts with a descriptive exception and nothing is deleted.
                    if (files.Count(f => !new FileInfo(f).Attributes.HasFlag(FileAttributes.Hidden)) > 0)
                    {
                        exception = new Exception(string.Format("Unable to delete directory '{0}' cause it contains non hidden files", dir));
                        return false;
                    }
                    EPNetUtils.Helper.DirectoryHelper.ForceDeleteDirectory(dir, includeRoot);
                    deleted = true;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                Logger.Instance.ErrorFormat(typeof(FileHelper), string.Format("Unable to delete directory '{0}' - exception={1}", dir, exception.ToString()));
            }
            finally
            {
                if (helper != null)
                    helper.Dispose();
            }
            return deleted;

        }
    }
}
