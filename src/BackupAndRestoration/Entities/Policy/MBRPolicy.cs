/*
 * Binds the MBR policy to the common range-rank base with a maximum and mode but adds no default
 * bands, so RangeRanks starts empty.
 */
using BackupAndRestoration.Entities.Rank;
using static BackupAndRestoration.Globals.Enumerations;

namespace BackupAndRestoration.Entities.Policy
{
    /// <summary>
    /// Policy/ranking for MBR policy
    /// </summary>
    public class MBRPolicy : BaseDetectionPolicy<Entities.Rank.RangRank<int>>
    {
        public MBRPolicy(int maxValue, DetectionMode mode) : base(maxValue,mode)
        {
        }

        protected override void SetDefaultRangeRanks()
        {
            
        }
    }
}
