/*
 * Copies, moves and deletes files for the backup code, coping with access and path-length limits.
 * A copy that isn't already impersonated and is denied access is retried once as the impersonated
 * user. A path too long for File.Copy is retried through the native CopyFile with the \\?\ prefix,
 * and Win32.File.SetFileOrFolderOwner then runs when copyOwner is set. Deletion checks write
 * access on the parent folder first and impersonates the session user when that check says so.
 */
using System;
using System.IO;
using EPNetUtils.NativeCode;
using BackupAndRestoration.Helpers.Logging;
using EPNetUtils.Core;
using LogLevel = EPNetUtils.Core.LogLevel;
using EPNetUtils.Helper;

namespace BackupAndRestoration.Helpers
{
    public class FileHelper
    {
        private static readonly Type _source = typeof(FileHelper);

        /// <summary>
        /// Prefix that lifts the Win32 path-length limit for the native calls below.
        /// </summary>
        private const string WIN32_EXTEND_MAX_PATH = @"\\?\";

        public static void Copy(string sourceFileName, string destFileName, bool overwrite, bool useImpersonate, bool copyOwner = true)
        {
            ImpersonatorHelper helper = null;

            try
            {
                /*Copying the file in the impersonated user by default*/
                if (useImpersonate)
                {
                    // Impersonation stays active for the copy and is undone in finally. Failing to
                    // impersonate throws a plain Exception, which the generic handler logs and
                    // rethrows.
                    helper = ImpersonatorHelper.Impersonate();
                    if (!helper.IsImpersonated)
                    {
                        helper.Dispose();
                        throw new Exception("Unable to impersonate");
                    }

                    Copy(sourceFileName, destFileName, overwrite, copyOwner);
                }
                else
                {
                    Copy(sourceFileName, destFileName, overwrite, copyOwner);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                /*In case unauthorized exception has raised and useImpersonated is true, throw it because useImpersonated is TRUE and there is no sence in getting here*/
                if (useImpersonate)
                    throw ex;

                /*In case unauthorized exception has raised and useImpersonated is FALSE,
                    * log it and try to impersonate to logged in user and try to copy the file again*/
                Logger.Instance.WriteLog(typeof(FileHelper), LogLevel.ERROR, "Failed to copy as admin, impersonate to logged in user. Exception={0}", ex.ToString());
                // Retries exactly once: the retry passes useImpersonate as true, so a second
                // denial is rethrown instead of looping.
                Copy(sourceFileName, destFileName, overwrite, true, copyOwner);

            }
            catch (Exception ex)
            {
                Logger.Instance.WriteLog(typeof(FileHelper), LogLevel.ERROR, "Failed to copy. Exception={0}", ex.ToString());
                throw;
            }
            finally
            {
                if (helper != null)
                    helper.Dispose();
            }
        }

        private static void Copy(string sourceFileName, string destFileName, bool overwrite, bool copyOwner)
        {
            bool copyFileResult = true;
            try
            {
                File.Copy(sourceFileName, destFileName, overwrite);
                Logger.Instance.WriteLog(typeof(FileHelper), LogLevel.DEBUG, "file copy from '{0}' to '{1}'", sourceFileName, destFileName);
            }
            catch (PathTooLongException)
            {
                // failIfDestinationExists is the inverse of overwrite. A false result becomes an
                // exception, so callers see the same throw-on-failure behaviour as File.Copy.
                copyFileResult = CopyUsingWinAPI(sourceFileName, destFileName, !overwrite);
                Logger.Instance.WriteLog(typeof(FileHelper), LogLevel.DEBUG, "file copy from '{0}' to '{1}' with PathTooLongException.", sourceFileName, destFileName);

                if (!copyFileResult)
                {
                    throw new Exception("Copy file is failed, PathTooLongException is raised, try InternalCopy not success");
                }
            }
            if (copyFileResult && copyOwner)
            {
                try
                {
                    // Owner failures are only logged, and the copy itself still counts as done.
                    Win32.File.SetFileOrFolderOwner(sourceFileName, destFileName);
                }
                catch (Exception ex)
                {
                    Logger.Instance.ErrorFormat(typeof(FileHelper), "Failed to set Owner, continue without set the Owner file", ex);
                }
            }
        }

        /// <summary>
        /// Adds the prefix once, so C:\data\f.txt becomes \\?\C:\data\f.txt, and an already
        /// prefixed path is returned as is.
        /// </summary>
        public static string FixPathForLong(string path)
        {
            if (!path.StartsWith(WIN32_EXTEND_MAX_PATH))
            {
                path = WIN32_EXTEND_MAX_PATH + path;
            }
            return path;
        }
        /// <summary>
        /// Copies an existing file to a new file.
        /// </summary>
        public static bool CopyUsingWinAPI(string sourceFile, string destinationFile, bool failIfDestinationExists)
        {
            // Any exception is swallowed and reported as false, the same as a false result from
            // CopyFile.
            bool retVal = false;
            try
            {
                sourceFile = FixPathForLong(sourceFile);
                destinationFile = FixPathForLong(destinationFile);
                retVal = Kernel32.CopyFile(sourceFile, destinationFile, failIfDestinationExists);
            }
            catch
            {

            }
            return retVal;
        }

        public static void Move(string sourceFile, string destinationFile, bool failIfDestinationExists)
        {
            // The source is deleted only after a successful copy, and the delete's outcome isn't
            // checked here.
            if (CopyUsingWinAPI(sourceFile, destinationFile, failIfDestinationExists))
                EPNetUtils.Helper.FileHelper.DeleteFileUsingWinApi(sourceFile);
        }

        /// <summary>
        /// Reports creation problems as false instead of throwing, and an existing folder counts as
        /// true.
        /// </summary>
        private static bool TryToCreateFolder(string folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Access is judged on the file's parent folder, since deleting needs write access there. A
        /// denied check returns false with the check's exception.
        /// </summary>
        public static bool TryDeleteFile(string file, out Exception exception, out bool useImpersonation)
        {
            uint userSessionId;
            string userAccount;
            bool deleted = false;
            ImpersonatorHelper helper = null;
            useImpersonation = false;
            try
            {
                /*Check if folder is writeable before deleting the file*/
                AccessControlTypeResult writeAccessFolderResult =
                    FileSecurityHelper.HasWriteAccessToFolder(Path.GetDirectoryName(file),
                                                              out useImpersonation,
                                                              out userAccount,
                                                              out userSessionId,
                                                              out exception);
                if (writeAccessFolderResult == AccessControlTypeResult.AllowAccess || writeAccessFolderResult == AccessControlTypeResult.ConditionalAllowAccess)
                {
                    // Runs the rest as the session user when the check requires it, and finally
                    // undoes this on every path.
                    if (useImpersonation)
                    {
                        helper = ImpersonatorHelper.Impersonate(userSessionId);
                    }

                    // A file that is already gone counts as deleted and returns true.
                    if (!File.Exists(file))
                        return true;
                    File.Delete(file);
                    deleted = true;
                }
            }
            catch (Exception ex)
            {
                deleted = false;
                exception = ex;
                Logger.Instance.ErrorFormat(typeof(FileHelper), string.Format("Unable to delete file '{0}' - exception={1}", file, ex));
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
