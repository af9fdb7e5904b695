/*
 * Path utilities for restore targets. They pick a free name by adding " (n)" before the extension
 * or after a folder name, find the topmost missing folder of a path, and split or test paths
 * regardless of length. Folder existence tests switch to the native long-path helper once a path
 * reaches 259 characters.
 */
using System;
using System.IO;
using BackupAndRestoration.Helpers.Logging;

namespace BackupAndRestoration.Helpers
{
    public static class PathHelper
    {
        private static readonly Type _source = typeof(PathHelper);

        /// <summary>
        /// IsPassMaxPath treats this length and above as too long for the ordinary System.IO calls.
        /// </summary>
        private const int MAX_PATH = 259;

        private delegate bool IsExists(string path);

        /// <summary>
        /// Returns false with path unchanged when path is null, empty or has no extension, when the
        /// file doesn't exist, or on error. Otherwise path becomes the first free name.
        /// </summary>
        public static bool AutoIncrementFullPath(ref string path, bool forceFirstIncrement, string suffix = null)
        {
            bool retVal = true;
            /*Checking whether path is file path, in our case, the path always contains the file name*/
            if (string.IsNullOrEmpty(path) || !Path.HasExtension(path))
                return false;

            try
            {
                /*The file doesn't exist? no need to increment*/
                if (!File.Exists(path))
                    return false;
                /*In cases we want to enforce the first increment, the path itself counts as taken*/
                string originalPath = path;
                // For example, with a.txt and a (1).txt present, path becomes a (2).txt. A suffix
                // "v" gives a (v1).txt instead.
                IncrementFullPath(ref path, candidate => (forceFirstIncrement && candidate == originalPath) || File.Exists(candidate), suffix);
                retVal = true;
            }
            catch
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Rejects names with an extension, such as backup.old. Otherwise path becomes the first
        /// free variant and that folder is created, without checking the result.
        /// </summary>
        public static bool AutoIncrementDirectory(ref string path)
        {
            bool retVal = true;
            /*Checking whether path is directory path, in our case, the path always contains the directory name without file name*/
            if (string.IsNullOrEmpty(path) || Path.HasExtension(path))
                return false;

            try
            {
                if (IsPassMaxPath(path))
                    IncrementPath(ref path, Win32.Directory.Exists);
                else
                    IncrementPath(ref path, Directory.Exists);

                retVal = true;
            }
            catch
            {
                retVal = false;
            }

            /*Create the directory*/
            if (retVal)
                DirectoryHelper.CreateDirectory(path);

            return retVal;
        }

        private static void IncrementPath(ref string path, IsExists exists, string suffix = null)
        {
            string newPath = path;

            int guard = 1;
            while (exists(newPath))
            {
                // Always built from the original path, so names go Dir (1), Dir (2), never Dir (1)
                // (1).
                newPath = string.Format("{0} ({1}{2})", path, suffix, guard);
                guard++;
            }

            path = newPath;
        }

        private static void IncrementFullPath(ref string path, IsExists exists, string suffix = null)
        {
            string newPath = path;

            int guard = 1;
            while (exists(newPath))
            {
                newPath = string.Format("{0} ({1}{2}){3}", Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)), suffix, guard, Path.GetExtension(newPath));
                guard++;
            }

            path = newPath;
        }

        /// <summary>
        /// Returns null when the folder exists, and otherwise climbs while the parent is missing.
        /// With only C:\a present, C:\a\b\c\d returns C:\a\b, and a path whose parent exists
        /// returns itself.
        /// </summary>
        public static string GetRootDirectoryNotExist(string path)
        {
            string retVal = path;
            if (Directory.Exists(retVal))
                return null;

            bool parentMissing = true;
            while (parentMissing)
            {
                var parentInfo = Directory.GetParent(retVal);
                parentMissing = parentInfo != null && (!Directory.Exists(retVal) && !parentInfo.Exists);
                if (parentInfo != null && !parentInfo.Exists)
                    retVal = parentInfo.ToString();
            }
            return retVal;
        }

        /// <summary>
        /// The folder part of a path, for paths of any length (empty when the path has no folder)
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            // Trailing separators are ignored before searching, so a\b\ and a\b both give a. \x
            // gives \, and C:\x gives C: without a trailing separator.
            int index = path.TrimEnd(Path.DirectorySeparatorChar).LastIndexOf(Path.DirectorySeparatorChar);
            if (index < 0)
                return string.Empty;

            return index == 0 ? path.Substring(0, 1) : path.Substring(0, index);
        }

        public static bool IsPassMaxPath(string path)
        {
            return (path != null && (path.Length >= MAX_PATH));
        }

        public static string GetLastFolder(string path)
        {
            string[] splits = path.Split(Path.DirectorySeparatorChar);
            // A trailing separator yields an empty string.
            return splits[splits.Length - 1];
        }

        public static bool IsFile(this string path)
        {
            return Path.HasExtension(path);
        }

        public static bool IsMetadata(this string path)
        {
            // Case-sensitive suffix check.
            return path.EndsWith(".ico") || path.EndsWith(".ini");
        }
    }
}
