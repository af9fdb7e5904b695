// Stands in for EPNetUtils.Helper.FileHelper (the maker's EPNetUtils.dll). The Win32 DeleteFile is File.Delete
// here, after dropping a long-path prefix (\\?\ or //?/). Both report failure by their result, never throw.
using System.IO;
using EPNetUtils.NativeCode;

namespace EPNetUtils.Helper
{
    public static class FileHelper
    {
        public static bool DeleteFileUsingWinApi(string path)
        {
            path = Kernel32.StripLongPathPrefix(path);
            return File.Exists(path) && TryDeleteFile(path);
        }

        public static bool TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return !File.Exists(path);
            }
            catch
            {
                return false;
            }
        }
    }
}
