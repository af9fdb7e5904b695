/*
 * Reads registry values from a user's hive under HKEY_USERS, located by SID, and reads a value by
 * path under the software key.
 */
using BackupAndRestoration.Helpers.Logging;
using EPNetUtils.Helper;
using Microsoft.Win32;
using System;

namespace BackupAndRestoration.Helpers
{
    public static class RegistriesHelper
    {
        /// <summary>
        /// Yields an empty array when the hive isn't loaded, the key is missing, or any error
        /// occurs. These errors are not logged.
        /// </summary>
        public static string[] GetUserValueNames(string sid, string key)
        {
            try
            {
                using (RegistryKey userKey = Microsoft.Win32.Registry.Users.OpenSubKey(sid))
                {
                    if (userKey != null)
                    {
                        using (RegistryKey keyObj = userKey.OpenSubKey(key))
                        {
                            if (keyObj != null)
                                return keyObj.GetValueNames();
                        }
                    }
                }
            }
            catch { }
            return new string[] { };
        }

        public static string GetUserValue(string sid, string key, string name)
        {
            try
            {
                object val = null;
                using (RegistryKey userKey = Microsoft.Win32.Registry.Users.OpenSubKey(sid))
                {
                    if (userKey != null)
                    {
                        using (RegistryKey keyObj = userKey.OpenSubKey(key))
                        {
                            // Values come back unexpanded, so %NAME% references stay in the text
                            // for the caller to resolve against the user's own variables.
                            if (keyObj != null)
                                val = keyObj.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                        }
                    }
                }
                // Non-string values such as DWORDs or multi-string arrays give null, as does any
                // logged error.
                if (val != null && val is string)
                {
                    return val.ToString();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.ErrorFormat(typeof(RegistriesHelper), "GetUserValue", ex);
            }
            return null;
        }

        /// <summary>
        /// Reading custom registry key value, 
        /// </summary>
        /// <param name="keyPath">The full registry key path that is from the registry root HKEY_LOCAL_MACHINE/CLASSES_ROOT etc, and without the valueName</param>
        /// <param name="valueName">the sub key name or the value called inside the registry path</param>
        public static string ReadSoftwareRegistryKeyValue(string keyPath, string valueName)
        {
            // The result is cast directly, so a value that isn't a string throws
            // InvalidCastException.
            return (string)EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false, true), keyPath, valueName);
        }
    }
}
