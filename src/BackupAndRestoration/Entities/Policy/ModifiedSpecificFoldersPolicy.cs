/*
 * Uses SpecificFolderRank, pairing a folder group with a point count, as its rank type; no default
 * entries are added, so RangeRanks starts empty after construction.
 */
using BackupAndRestoration.Entities.Rank;
using static BackupAndRestoration.Globals.Enumerations;

namespace BackupAndRestoration.Entities.Policy
{
    /// <summary>
    /// Policy/ranking for modified specific folders
    /// </summary>
    public class ModifiedSpecificFoldersPolicy : BaseDetectionPolicy<SpecificFolderRank>
    {
        public ModifiedSpecificFoldersPolicy(int maxValue, DetectionMode mode) 
            : base(maxValue, mode)
        {
        }

        protected override void SetDefaultRangeRanks()
        {

        }
    }
}
