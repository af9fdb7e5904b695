// Stands in for the kernel32 P/Invoke declarations (BackupAndRestoration.NativeCode) that
// Helpers.Win32.Directory and DriverInfoHelper call, over System.IO. Long-path prefixes (\\?\, //?/) are
// dropped; the calls return false / INVALID_* instead of throwing. This host has no DOS device names:
// QueryDosDevice finds none (0), so the driver's paths pass through unchanged. FindFirstFile takes
// "<folder>\*" and lists the folder's entries (no "." or ".."), keeping each search under a handle number.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EPNetUtils.NativeCode;

namespace BackupAndRestoration.NativeCode
{
    public static class NativeTypes
    {
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [Flags]
        public enum FileAttributes : uint
        {
            FILE_ATTRIBUTE_READONLY = 0x1,
            FILE_ATTRIBUTE_HIDDEN = 0x2,
            FILE_ATTRIBUTE_DIRECTORY = 0x10,
            FILE_ATTRIBUTE_ARCHIVE = 0x20,
            FILE_ATTRIBUTE_NORMAL = 0x80,
            FILE_ATTRIBUTE_REPARSE_POINT = 0x400,
            INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF
        }

        /// <summary>
        /// Holds only the attributes and the name; the kernel32 WIN32_FIND_DATA also carries
        /// timestamps, the file size and the 8.3 alternate name.
        /// </summary>
        public struct WIN32_FIND_DATA
        {
            public System.IO.FileAttributes dwFileAttributes;
            public string cFileName;
        }
    }

    public static class NativeMethods
    {
        private static readonly Dictionary<long, Queue<FileSystemInfo>> Searches = new Dictionary<long, Queue<FileSystemInfo>>();
        private static long lastHandle;

        public static uint QueryDosDevice(string deviceName, StringBuilder targetPath, int max)
        {
            return 0;
        }

        public static bool CreateDirectory(string path, IntPtr securityAttributes)
        {
            path = Kernel32.StripLongPathPrefix(path);
            return GetFileAttributes(path) == NativeTypes.FileAttributes.INVALID_FILE_ATTRIBUTES
                && Try(() => Directory.CreateDirectory(path));
        }

        public static bool RemoveDirectory(string path)
        {
            return Try(() => Directory.Delete(Kernel32.StripLongPathPrefix(path), false));
        }

        /// <summary>
        /// Failures here give INVALID_FILE_ATTRIBUTES without setting the thread's last Win32
        /// error, unlike kernel32, so GetLastWin32Error cannot explain them.
        /// </summary>
        public static NativeTypes.FileAttributes GetFileAttributes(string path)
        {
            var attributes = NativeTypes.FileAttributes.INVALID_FILE_ATTRIBUTES;
            Try(() => attributes = (NativeTypes.FileAttributes)File.GetAttributes(Kernel32.StripLongPathPrefix(path)));
            return attributes;
        }

        public static IntPtr FindFirstFile(string pattern, out NativeTypes.WIN32_FIND_DATA data)
        {
            pattern = Kernel32.StripLongPathPrefix(pattern);
            int cut = pattern.LastIndexOfAny(new[] { '\\', '/' });
            string folder = cut < 0 ? "." : pattern.Substring(0, Math.Max(cut, 1));
            Queue<FileSystemInfo> entries = null;
            Try(() => entries = new Queue<FileSystemInfo>(new DirectoryInfo(folder).EnumerateFileSystemInfos(pattern.Substring(cut + 1))));
            data = default(NativeTypes.WIN32_FIND_DATA);
            if (entries == null || entries.Count == 0)
            {
                return NativeTypes.INVALID_HANDLE_VALUE;
            }
            lock (Searches)
            {
                Searches.Add(++lastHandle, entries);
                var handle = new IntPtr(lastHandle);
                FindNextFile(handle, out data);
                return handle;
            }
        }

        public static bool FindNextFile(IntPtr handle, out NativeTypes.WIN32_FIND_DATA data)
        {
            data = default(NativeTypes.WIN32_FIND_DATA);
            lock (Searches)
            {
                if (!Searches.TryGetValue(handle.ToInt64(), out var entries) || entries.Count == 0)
                {
                    return false;
                }
                var entry = entries.Dequeue();
                data = new NativeTypes.WIN32_FIND_DATA { dwFileAttributes = entry.Attributes, cFileName = entry.Name };
                return true;
            }
        }

        public static bool FindClose(IntPtr handle)
        {
            lock (Searches)
            {
                return Searches.Remove(handle.ToInt64());
            }
        }

        private static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
