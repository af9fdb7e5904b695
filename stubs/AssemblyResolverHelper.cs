// Stands in for EPNetUtils.Helper.AssemblyResolverHelper (the maker's EPNetUtils.dll).
// Hands folders on to AssemblyResolver; the registry form reads the folder from HKLM\SOFTWARE (Mono's
// file-backed registry) and adds it when the value is there.
namespace EPNetUtils.Helper
{
    public static class AssemblyResolverHelper
    {
        public static void AddDirectory(string dir)
        {
            EPNetAssemblyResolver.AssemblyResolver.AddDirectory(dir);
        }

        public static void AddDirectoryFromSoftwareRegistry(string keyPath, string valueName)
        {
            using (var software = RegistryHelper.OpenKey_Software_x86(false, false))
            {
                AddDirectory(RegistryHelper.GetValueByPath(software, keyPath, valueName) as string);
            }
        }
    }
}
