/*
 * A general policy over integer range ranks that only passes the maximum and mode to the base and
 * adds no default bands.
 */
using static BackupAndRestoration.Globals.Enumerations;

namespace BackupAndRestoration.Entities.Policy
{
    /// <summary>
    /// General ranking policy
    /// </summary>
    public class RankingPolicy : BaseDetectionPolicy<Entities.Rank.RangRank<int>>
    {
        public RankingPolicy(int maxValue, DetectionMode mode) 
            : base(maxValue, mode)
        {
        }

        protected override void SetDefaultRangeRanks()
        {
        }
    }
}
