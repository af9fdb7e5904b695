// Stands in for EPNetUtils.NativeCode.Kernel32 (the maker's kernel32 P/Invoke wrapper).
// CopyFile is System.IO's File.Copy on this host; a leading long-path prefix (\\?\ or //?/) is
// dropped first. Like kernel32 it reports failure by returning false instead of throwing.
using System.IO;

namespace EPNetUtils.NativeCode
{
    public static class Kernel32
    {
        public static bool CopyFile(string existingFile, string newFile, bool failIfExists)
        {
            try
            {
                File.Copy(StripLongPathPrefix(existingFile), StripLongPathPrefix(newFile), !failIfExists);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>The plain path of a long-path prefixed one (the other stand-ins over kernel32 use it too)</summary>
        internal static string StripLongPathPrefix(string path)
        {
            return path.StartsWith(@"\\?\") ? path.Substring(4) : path.StartsWith("//?/") ? path.Substring(3) : path;
        }
    }
}
