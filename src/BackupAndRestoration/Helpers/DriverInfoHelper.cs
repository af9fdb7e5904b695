/*
 * Maps NT device names of local drives, as QueryDosDevice reports them, to drive letters so that
 * device-form paths can be rewritten with a letter. A static dictionary keyed by device name is
 * filled in the static constructor and rescanned on any lookup miss. A path that still matches
 * nothing adds an entry with an empty letter, so later lookups of it hit but leave the path
 * unchanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;
using BackupAndRestoration.Extensions;
using BackupAndRestoration.Helpers.Win32;
using BackupAndRestoration.NativeCode;

namespace BackupAndRestoration.Helpers
{
    public struct DriverDetails
    {
        public string Volume { get; set; }
        public string Ltr { get; set; }
    }

    public static class DriverInfoHelper
    {
        /// <summary>
        /// Keyed by device name with ordinal case-insensitive comparison; both Init and
        /// ReplaceVolumeWithLtrDriver add entries to it.
        /// </summary>
        private static Dictionary<string, DriverDetails> driver_details;

        static DriverInfoHelper()
        {
            driver_details = new Dictionary<string, DriverDetails>(StringComparer.OrdinalIgnoreCase);

            Init();
        }

        private static void Init()
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                //fix uneeded backslash
                //extract driver volume Guid
                var ltrDriver = Path.GetPathRoot(drive.Name).Replace("\\", "");
                // A drive.Name such as "C:\" has become "C:" above, the form QueryDosDevice takes.
                // Drives whose query fails, and device names already present, are skipped, so Init
                // can rerun without a duplicate-key exception from Add.
                var driverVolumeGuid = GetRealPath(ltrDriver);
                if (!string.IsNullOrEmpty(driverVolumeGuid) && !string.IsNullOrEmpty(ltrDriver) && !driver_details.ContainsKey(driverVolumeGuid))
                {
                    //create drivers dictionary
                    var driverDetails = new DriverDetails() { Volume = driverVolumeGuid, Ltr = ltrDriver };
                    driver_details.Add(driverVolumeGuid, driverDetails);
                }
            }
        }

        private static string GetRealPath(string driverLtr)
        {
            StringBuilder volumeNameBuilder = new StringBuilder(250);
            uint res = NativeMethods.QueryDosDevice(driverLtr, volumeNameBuilder, 250);
            // QueryDosDevice returns 0 on failure, and this method then returns null so Init skips
            // the drive.
            if (res == 0)
                return null;
            else
                return volumeNameBuilder.ToString();
        }

        public static List<DriverDetails> drivers()
        {
            return driver_details.Values.ToList();
        }

        /// <summary>
        /// On a miss, rescans drives once to pick up drives added since the last scan. For example,
        /// \Device\HarddiskVolume3\dir\a.txt with Ltr "C:" becomes C:\dir\a.txt, and a bare
        /// \Device\HarddiskVolume3 becomes "C:" and then gains a separator to give "C:\". When only
        /// a fallback entry matches, ltrDriver is empty and the path comes back unchanged.
        /// </summary>
        public static string ReplaceVolumeWithLtrDriver(string path, out string ltrDriver)
        {
            DriverDetails driverDetails;
            if (!TryGetValueByPath(path, out driverDetails))
            {
                Init();
                if (!TryGetValueByPath(path, out driverDetails))
                {
                    // Caches the path's directory with an empty letter, so the next call for a
                    // path under it matches without another rescan.
                    var driverName = PathHelper.GetDirectoryName(path);
                    driverDetails = new DriverDetails() { Volume = driverName, Ltr = string.Empty };
                    driver_details.Add(driverName, driverDetails);
                }
            }

            ltrDriver = driverDetails.Ltr;
            if (!string.IsNullOrEmpty(ltrDriver))
            {
                var pathTemp = path.ReplaceCaseInsensitive(driverDetails.Volume, driverDetails.Ltr);
                if (pathTemp.EndsWith(":"))
                {
                    pathTemp += Path.DirectorySeparatorChar;
                }
                path = pathTemp;
            }

            return path;
        }

        private static bool TryGetValueByPath(string path, out DriverDetails details)
        {
            foreach (var pair in driver_details)
            {
                //check if partial contains, up to a separator (HarddiskVolume1 is not in HarddiskVolume10)
                int index = path.IndexOf(pair.Key, StringComparison.CurrentCultureIgnoreCase), end = index + pair.Key.Length;
                // The key must end at the path's end or be followed by a separator, or itself end
                // in one (checked via path[end - 1]). An empty key matches any path. Only the
                // first occurrence of each key is tested, and the first matching entry in
                // dictionary order wins.
                if (index >= 0 && (end == path.Length || pair.Key.Length == 0 || "\\/".IndexOf(path[end]) >= 0 || "\\/".IndexOf(path[end - 1]) >= 0))
                {
                    details = pair.Value;
                    return true;
                }
            }
            // On a miss, both fields are null.
            details = new DriverDetails() { Volume = null, Ltr = null };
            return false;
        }
    }
}
