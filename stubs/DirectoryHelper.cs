// Stands in for EPNetUtils.Helper.DirectoryHelper (the maker's EPNetUtils.dll).
// Over System.IO: ListFiles lists a folder's files (leaving out Hidden ones unless asked; Mono marks
// dot-files Hidden), ForceDeleteDirectory clears ReadOnly attributes, deletes the folder's content and, with
// includeRoot, the folder itself.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EPNetUtils.Helper
{
    public static class DirectoryHelper
    {
        public static List<string> ListFiles(string dir, string searchPattern, SearchOption option, bool includeHidden)
        {
            return Directory.EnumerateFiles(dir, searchPattern, option)
                .Where(f => includeHidden || (File.GetAttributes(f) & FileAttributes.Hidden) == 0)
                .ToList();
        }

        public static void ForceDeleteDirectory(string dir, bool includeRoot)
        {
            var root = new DirectoryInfo(dir);
            foreach (var entry in root.EnumerateFileSystemInfos("*", SearchOption.AllDirectories).Concat(new[] { root }))
            {
                if ((entry.Attributes & FileAttributes.ReadOnly) != 0)
                {
                    entry.Attributes &= ~FileAttributes.ReadOnly;
                }
            }
            foreach (var entry in root.EnumerateFileSystemInfos())
            {
                if (entry is DirectoryInfo folder)
                {
                    folder.Delete(true);
                }
                else
                {
                    entry.Delete();
                }
            }
            if (includeRoot)
            {
                root.Delete();
            }
        }
    }
}
