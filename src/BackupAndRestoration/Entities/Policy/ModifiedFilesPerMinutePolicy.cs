/*
 * Sets default per-minute bands from the policy maximum, which the base constructor stores before
 * it calls SetDefaultRangeRanks.
 */
using BackupAndRestoration.Entities.Rank;
using static BackupAndRestoration.Globals.Enumerations;

namespace BackupAndRestoration.Entities.Policy
{
    /// <summary>
    /// Policy/ranking for modified files per minute
    /// </summary>
    public class ModifiedFilesPerMinutePolicy : BaseDetectionPolicy<RangRank<int>>
    {
        public ModifiedFilesPerMinutePolicy(int maxValue, DetectionMode mode) : base(maxValue,mode)
        {
        }

        protected override void SetDefaultRangeRanks()
        {
            // Each band spans a tenth of the maximum and its rank rises by two, with fractions
            // truncated by the int cast: a maximum of 50 gives 10-15 rank 2 up to 40-45 rank 8,
            // and 50 onward is rank 10.
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.2), (int)(MaxValueFromPolicy * 0.3), 2));
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.4), (int)(MaxValueFromPolicy * 0.5), 4));
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.6), (int)(MaxValueFromPolicy * 0.7), 6));
            RangeRanks.Add(new RangRank<int>((int)(MaxValueFromPolicy * 0.8), (int)(MaxValueFromPolicy * 0.9), 8));
            RangeRanks.Add(new RangRank<int>(MaxValueFromPolicy, int.MaxValue, 10));
        }
    }
}
