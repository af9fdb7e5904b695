/*
 * Converts NT paths under \device\mup\, the network device, into local drive paths by matching
 * administrative share names such as c$ or admin$ against the local drive letters. The static
 * constructor builds its letter list from DriverInfoHelper's drive map, and this happens only
 * once. Letters of drives that appear later are therefore never in the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using BackupAndRestoration.Globals;
using System.Collections.Concurrent;

namespace BackupAndRestoration.Helpers
{
    public class UNCHelper
    {
        private static readonly string MupPrefix;
        private static List<string> driversList;
        private static string machineName;
        private static string windowsFolderPrefix;

        static UNCHelper()
        {
            driversList = new List<string>();
            // Each Ltr such as "C:" is stored as "C". Drives whose device query failed are absent,
            // and "admin" is appended last.
            DriverInfoHelper.drivers().ForEach(item => { driversList.Add(item.Ltr.Replace(":", string.Empty)); });
            driversList.Add("admin");
            // The prefix is lowercase, which lets TryConvertMupToLocalPaths match it after
            // lowercasing its input.
            MupPrefix = string.Format(@"{0}device{0}mup{0}", Path.DirectorySeparatorChar);
            // Stored with a trailing separator so removing it leaves the share name at the start
            // of the path.
            machineName = Environment.MachineName + Path.DirectorySeparatorChar;
            // the admin$ share is the Windows folder
            windowsFolderPrefix = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Is the path an NT path under the MUP device (a network path as the driver reports it) that needs a local form
        /// </summary>
        public static bool IsNtPathToEscape(string path)
        {
            return !string.IsNullOrEmpty(path) && path.StartsWith(MupPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The local path of an NT path under the MUP device, string.Empty for any other path
        /// </summary>
        public static string NormalizeNtPathToLocalPath(string path)
        {
            List<string> paths;
            // For a share that matches no drive, the first candidate is the one built from the
            // first letter in driversList.
            if (TryConvertMupToLocalPaths(path, out paths) && paths.Count > 0)
            {
                return paths[0];
            }
            return string.Empty;
        }

        public static bool TryConvertMupToLocalPaths(string path, out List<string> paths)
        {
            if (string.IsNullOrEmpty(path))
            {
                paths = null;
                return false;
            }
            // Lowercasing makes the plain StartsWith match the lowercase MupPrefix, but it also
            // makes the remainder of every returned path lowercase.
            string cleaned_path = path.ToLower();
            if (!cleaned_path.StartsWith(MupPrefix))
            {
                paths = null;
                return false;
            }
            paths = new List<string>();
            cleaned_path = cleaned_path.Remove(0, MupPrefix.Length);
            //remove machine name if exists
            if (cleaned_path.StartsWith(machineName, StringComparison.CurrentCultureIgnoreCase))
            {
                cleaned_path = cleaned_path.Remove(0, machineName.Length);
            }
            // Trace: with this machine named HOST, \device\mup\host\c$\dir\f.txt is reduced to
            // c$\dir\f.txt, matches "C$\" case-insensitively and becomes C:\dir\f.txt.
            // admin$\system32\x becomes the Windows folder path followed by system32\x.
            foreach (var driver in driversList)
            {
                var cleanMupPrefix = driver + "$" + Path.DirectorySeparatorChar;
                var driverFormatPrefix = driver == "admin" ? windowsFolderPrefix : driver + ":" + Path.DirectorySeparatorChar;

                if (cleaned_path.StartsWith(cleanMupPrefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    //found matching driver - change the path
                    cleaned_path = driverFormatPrefix + cleaned_path.Remove(0, cleanMupPrefix.Length);
                    paths.Add(cleaned_path);
                    return true;
                }
            }
            // No share prefix matched, so one candidate is added per entry in driversList, with
            // the whole remainder appended. For example, the C entry turns host\share\f into
            // C:\host\share\f.
            foreach (var driver in driversList)
            {
                var driverFormatPrefix = driver + ":" + Path.DirectorySeparatorChar;
                paths.Add(driverFormatPrefix + cleaned_path);
            }
            return true;
        }
    }
}
