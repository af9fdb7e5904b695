/*
 * Reads the "sid" property of a WMI ManagementObject and turns it into an account name without its
 * domain part. TryGetUserName builds on TryGetSid, and both return false instead of throwing when
 * the property is missing or empty or when translation fails.
 */
using System;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace BackupAndRestoration.Extensions
{
    public static class ManagementObjectExtensions
    {
        public static bool TryGetUserName(this ManagementObject m, out string username)
        {
            string sid = null;
            username = null;
            if (!TryGetSid(m, out sid))
            {
                return false;
            }
            try
            {
                // Translate throws when the SID maps to no account; the empty catch below turns
                // that into a false result.
                username = new SecurityIdentifier(sid).Translate(typeof(NTAccount)).ToString();
                if (!string.IsNullOrEmpty(username))
                {
                    //parse the username
                    username = username.Split('\\').Last();
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static bool TryGetSid(this ManagementObject m, out string sid)
        {
            sid = null;
            try
            {
                sid = m["sid"].ToString();
                return !string.IsNullOrEmpty(sid);
            }
            catch { }
            return false;
        }
    }
}
