/*
 * Holds rank bands for modified files of chosen types together with a list of extensions; the
 * bands come from the maximum inside the base constructor.
 */
using BackupAndRestoration.Entities.Rank;
using static BackupAndRestoration.Globals.Enumerations;
using System.Collections.Generic;

namespace BackupAndRestoration.Entities.Policy
{
    /// <summary>
    /// Policy/ranking for modified specific files
    /// </summary>
    public class ModifiedSpecificFileTypePolicy : BaseDetectionPolicy<Entities.Rank.RangRank<int>>
    {
        public ModifiedSpecificFileTypePolicy(int maxValue, DetectionMode mode) 
            : base(maxValue, mode)
        {
            // Assigned only after the base constructor, and so after SetDefaultRangeRanks, which
            // therefore cannot read Extensions.
            Extensions = new List<string>();
        }

        public List<string> Extensions { get; set; }

        protected override void SetDefaultRangeRanks()
        {
            // The casts truncate here as well: a maximum of 7 yields a first band of 1 to 2.
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.2), (int)(MaxValueFromPolicy * 0.3), 2));
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.4), (int)(MaxValueFromPolicy * 0.5), 4));
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.6), (int)(MaxValueFromPolicy * 0.7), 6));
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.8), (int)(MaxValueFromPolicy * 0.9), 8));
            RangeRanks.Add(new RangRank<int>(MaxValueFromPolicy, int.MaxValue, 10));
        }
    }
}
