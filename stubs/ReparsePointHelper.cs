// Stands in for EPNetUtils.Helper.FileSecurity.ReparsePointHelper (the maker's EPNetUtils.dll). Mono marks
// symbolic links (dangling ones too) FileAttributes.ReparsePoint. With checkParentDir every parent up to
// the root is checked too; missing paths are skipped.
using System.IO;

namespace EPNetUtils.Helper.FileSecurity
{
    public static class ReparsePointHelper
    {
        public static bool Exists(string path, bool checkParentDir)
        {
            string current = string.IsNullOrEmpty(path) ? null : Path.GetFullPath(path);
            while (!string.IsNullOrEmpty(current))
            {
                try
                {
                    if ((File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                    // missing: skipped
                }
                current = checkParentDir ? Path.GetDirectoryName(current) : null;
            }
            return false;
        }
    }
}
