// Stands in for EPNetUtils.Helper.RegistryHelper (the maker's EPNetUtils.dll).
// Over Mono's registry, kept in files (HKLM: /etc/mono/registry). Mono has one view: the 32-bit view of
// HKLM\SOFTWARE is HKLM\SOFTWARE itself. GetValueByPath returns null when the key or value is missing.
using Microsoft.Win32;

namespace EPNetUtils.Helper
{
    public static class RegistryHelper
    {
        public static RegistryKey OpenKey_Software_x86(bool writable, bool createIfMissing)
        {
            var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            var key = baseKey.OpenSubKey("SOFTWARE", writable);
            if (key == null && createIfMissing)
            {
                key = baseKey.CreateSubKey("SOFTWARE");
            }
            return key;
        }

        public static object GetValueByPath(RegistryKey root, string keyPath, string valueName)
        {
            if (root == null)
            {
                return null;
            }
            using (var key = root.OpenSubKey(keyPath))
            {
                return key == null ? null : key.GetValue(valueName);
            }
        }
    }
}
