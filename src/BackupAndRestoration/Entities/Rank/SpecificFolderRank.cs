using static BackupAndRestoration.Globals.Enumerations;

namespace BackupAndRestoration.Entities.Rank
{
    /// <summary>
    /// Rank for the specific folder group 
    /// Example: the folder 'Documents' belongs to <<Documents>> group - 
    /// we peroform a rank by comparing HOW MANY specific files from Documents group
    /// has been modified
    /// </summary>
    public class SpecificFolderRank
    {
        /// <summary>
        /// Represents a folder group 
        /// Example: the folder 'Documents' belongs to <<Documents>> group
        /// </summary>
        public ShellFoldersGroup Group { get; private set; }

        /// <summary>
        /// The number of user specific folders that has been modified
        /// </summary>
        public int Points { get; private set; }

        /// <summary>
        /// C'tor
        /// </summary>
        public SpecificFolderRank(ShellFoldersGroup group, int points)
        {
            Group = group;
            Points = points;
        }

        /// <summary>
        /// Hash and equality both use Group and Points, so two ranks with the same pair act as one
        /// key in a set or dictionary.
        /// </summary>
        public override int GetHashCode()
        {
            return Group.ToString().GetHashCode() + Points.GetHashCode();
        }

        /// <summary>
        /// Equal only to another SpecificFolderRank with the same Group and Points; null or any
        /// other type compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            SpecificFolderRank rank = obj as SpecificFolderRank;
            if (rank == null)
                return false;

            return rank.Group == Group && rank.Points == Points;
        }
    }
}
