// Stands in for EPNetUtils.Helper.FileSecurityHelper and AccessControlTypeResult (the maker's EPNetUtils.dll).
// A real write-access check: a uniquely named file is created in the folder and deleted again (Deny, with
// the error, when that fails). The process user does it: no impersonation, session 0.
using System;
using System.IO;

namespace EPNetUtils.Helper
{
    public enum AccessControlTypeResult
    {
        AllowAccess,
        ConditionalAllowAccess,
        Deny
    }

    public static class FileSecurityHelper
    {
        public static AccessControlTypeResult HasWriteAccessToFolder(string folder, out bool requiresImpersonation, out string userAccount, out uint sessionId, out Exception error)
        {
            requiresImpersonation = false;
            userAccount = Environment.UserName;
            sessionId = 0;
            error = null;
            try
            {
                string probe = Path.Combine(folder, "~write-check-" + Guid.NewGuid().ToString("N") + ".tmp");
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                return AccessControlTypeResult.AllowAccess;
            }
            catch (Exception ex)
            {
                error = ex;
                return AccessControlTypeResult.Deny;
            }
        }
    }
}
