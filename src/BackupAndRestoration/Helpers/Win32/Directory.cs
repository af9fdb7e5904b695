/*
 * Works on directories through Win32 calls on \\?\-prefixed paths, so lengths beyond the usual
 * limit work. Creation walks the path segment by segment and creates each level the
 * attribute-based existence test doesn't find. Emptying and listing walk one folder with a
 * find-first/find-next handle and skip the . and .. entries.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using EPNetUtils.Helper;
using BackupAndRestoration.NativeCode;

namespace BackupAndRestoration.Helpers.Win32
{
    static class Directory
    {
        const string WIN32_EXTEND_MAX_PATH = @"\\?\";

        private static readonly string slash = Path.DirectorySeparatorChar.ToString();
        private static readonly char cslash = Path.DirectorySeparatorChar;

        public static void Create(string directory)
        {
            directory = FixPathForLong(directory);
            string LowDevicePath = directory.ToLower();
            // Only paths already in \\?\UNC\ form, in any letter case, take the UNC branch.
            string slashUnc = slash + slash + "?" + slash + "unc";
            bool isUnc = LowDevicePath.StartsWith(slashUnc);
            List<string> paths = new List<string>();
            // Splitting drops empty pieces, so \\?\C:\a\b gives ?, C:, a, b, and
            // \\?\UNC\srv\share\x gives ?, UNC, srv, share, x.
            paths.AddRange(directory.Split(new char[] { cslash }, StringSplitOptions.RemoveEmptyEntries));

            var newDirTemp = slash + slash + "?" + slash;
            int pathIndex;
            // The base holds the prefix and volume (C:\ or UNC\srv\) and is never created.
            // Creation starts at index 2 or 3, so for UNC paths the share level is checked first.
            if (isUnc)
            {
                newDirTemp += "UNC" + slash + paths[2] + slash;
                pathIndex = 3;
            }
            else
            {
                newDirTemp += paths[1] + slash;
                pathIndex = 2;
            }

            while (pathIndex < paths.Count)
            {
                newDirTemp += paths[pathIndex] + slash;

                if (!Exists(newDirTemp))
                {
                    // Each level ends with a separator. A level that exists as a folder is
                    // skipped, so calling Create on an existing tree does nothing.
                    var myres = NativeMethods.CreateDirectory(newDirTemp, IntPtr.Zero);
                    // Read at once, before another call can replace the error, and thrown as a
                    // Win32Exception when creation fails. Levels made before the failure stay.
                    int lastWin32Err = Marshal.GetLastWin32Error();
                    if (!myres)
                    {
                        throw new Win32Exception(lastWin32Err);
                    }
                }
                pathIndex++;
            }
        }

        /// <summary>
        /// Removes everything inside directory but leaves directory itself. Subfolders are emptied
        /// by recursion and then removed, and a failed removal throws.
        /// </summary>
        public static void Delete(string directory) 
        {
            NativeTypes.WIN32_FIND_DATA findData;
            IntPtr findHandle = NativeMethods.FindFirstFile(directory + @"\*", out findData);

            try
            {
                if (findHandle != NativeTypes.INVALID_HANDLE_VALUE)
                {
                    bool found;
                    do
                    {
                        string currentFileName = findData.cFileName;

                        // The directory-bit test sends . and .. into this branch, where they are
                        // skipped so the walk doesn't revisit itself or climb to the parent.
                        if ((findData.dwFileAttributes & System.IO.FileAttributes.Directory) != 0)
                        {
                            // This is a directory
                            if (currentFileName != "." && currentFileName != "..")
                            {
                                string fullDir = Path.Combine(directory, currentFileName);
                                Delete(fullDir);

                                bool res = NativeMethods.RemoveDirectory(fullDir);
                                int lastWin32Err = Marshal.GetLastWin32Error();
                                if (!res)
                                {
                                    throw new Win32Exception(lastWin32Err);
                                }
                            }
                        }
                        else
                        {
                            // This is a file in the directory
                            EPNetUtils.Helper.FileHelper.DeleteFileUsingWinApi(Path.Combine(directory, currentFileName));
                        }
                        found = NativeMethods.FindNextFile(findHandle, out findData);
                    } while (found);


                }
            }
            finally
            {
                // The search handle is closed even when a removal throws.
                NativeMethods.FindClose(findHandle);
            }
        }

        /// <summary>
        /// True only for an existing directory. A file or a missing path gives false.
        /// </summary>
        public static bool Exists(string directory)
        {
            var result = NativeMethods.GetFileAttributes(directory);
            if (result == NativeTypes.FileAttributes.INVALID_FILE_ATTRIBUTES)
                return false;

            return result.HasFlag(NativeTypes.FileAttributes.FILE_ATTRIBUTE_DIRECTORY);
        }

        /// <summary>
        /// Lists full paths of files and folders one level down, without recursion. A folder the
        /// search can't open yields an empty array.
        /// </summary>
        public static string[] GetFileSystemEntries(string directory)
        {
            List<string> retVal = new List<string>();
            NativeTypes.WIN32_FIND_DATA findData;
            IntPtr findHandle = NativeMethods.FindFirstFile(directory + @"\*", out findData);

            if (findHandle != NativeTypes.INVALID_HANDLE_VALUE)
            {
                bool found;
                do
                {
                    string currentFileName = findData.cFileName;

                    if ((findData.dwFileAttributes & System.IO.FileAttributes.Directory) != 0)
                    {
                        // This is a directory
                        if (currentFileName != "." && currentFileName != "..")
                        {
                            retVal.Add(Path.Combine(directory, currentFileName));
                        }
                    }
                    else
                    {
                        // This is a file in the directory
                        retVal.Add(Path.Combine(directory, currentFileName));
                    }
                    found = NativeMethods.FindNextFile(findHandle, out findData);
                } while (found);
            }
            NativeMethods.FindClose(findHandle);

            return retVal.ToArray();
        }

        public static string FixPathForLong(string path)
        {
            if (!path.StartsWith(WIN32_EXTEND_MAX_PATH))
            {
                path = WIN32_EXTEND_MAX_PATH + path;
            }
            return path;
        }
    }

}
