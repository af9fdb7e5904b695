/*
 * Keeps the rank bands for modified pot-files plus a map from directory to watched extensions; the
 * base constructor fills the bands once, and SetPolicyFullPaths later rebuilds the map.
 */
using System;
using System.Collections.Generic;
using BackupAndRestoration.Entities.Rank;
using static BackupAndRestoration.Globals.Enumerations;
using System.IO;

namespace BackupAndRestoration.Entities.Policy
{
    /// <summary>
    /// Policy/ranking for modified pot-files
    /// </summary>
    public class DummyPotFilesFilesPolicy : BaseDetectionPolicy<Rank.RangRank<int>>
    {
        public Dictionary<string, List<Extension>> PolicyExtensionsPerPath = new Dictionary<string, List<Extension>>();
        public DummyPotFilesFilesPolicy(int maxValue, DetectionMode mode) : base(maxValue, mode)
        {
        }

        public void SetPolicyFullPaths(List<string> paths)
        {
            // A null or empty list returns at once and keeps the previous map instead of clearing
            // it.
            if (paths == null || paths.Count == 0) return;

            PolicyExtensionsPerPath.Clear();
            foreach (string item in paths)
            {
                string pathName = Path.GetDirectoryName(item);
                string extName = Path.GetFileName(item);
                Extension extension;
                // The file name part must parse, ignoring case, as an Extension member or the
                // entry is skipped; "dir\name" files the parsed name under key "dir".
                if (!Enum.TryParse<Extension>(extName, true, out extension)) continue;

                if (PolicyExtensionsPerPath.ContainsKey(pathName))
                {
                    // Several entries for one directory append to its list, and duplicates are
                    // kept.
                    PolicyExtensionsPerPath[pathName].Add(extension);
                }
                else
                {
                    PolicyExtensionsPerPath.Add(pathName, new List<Extension>() { extension });
                }
            }
        }

        protected override void SetDefaultRangeRanks()
        {
            // The int casts truncate, so a maximum of 7 gives a first band of 1 to 2.
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.2), (int)(MaxValueFromPolicy * 0.3), 2));
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.4), (int)(MaxValueFromPolicy * 0.5), 4));
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.6), (int)(MaxValueFromPolicy * 0.7), 6));
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.8), (int)(MaxValueFromPolicy * 0.9), 8));
            RangeRanks.Add(new RangRank<int>(MaxValueFromPolicy, int.MaxValue, 10));
        }
    }
}
