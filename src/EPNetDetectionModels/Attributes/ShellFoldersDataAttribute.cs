using System;
using BackupAndRestoration.Globals.Enumerations;
using EPNetUtils.Helper;

namespace BackupAndRestoration.Attributes
{
    /// <summary>
    /// Gives details about specific shell folders 
    /// </summary>
    public class ShellFoldersDataAttribute : Attribute
    {
        /// <summary>
        /// C'tor
        /// </summary>
        /// <param name="folderId">Folder 'known id'</param>
        /// <param name="folderType">Private/Public</param>
        /// <param name="foldersGroup">Documents/Music/Pictures/...</param>
        public ShellFoldersDataAttribute(KnownFolderType folderId, ShellFolderType folderType, ShellFoldersGroup foldersGroup)
        {
            FolderId = folderId;
            FolderType = folderType;
            FolderGroup = foldersGroup;
            IsPublic = (folderType == ShellFolderType.Public);
        }

        /// <summary>
        /// Is this shell folder is public
        /// </summary>
        public bool IsPublic { get; }

        /// <summary>
        /// What is the folder type (Private/Public)
        /// </summary>
        public ShellFolderType FolderType { get; }

        /// <summary>
        /// What is the folder "type" - documents/pictures/music/...
        /// </summary>
        public ShellFoldersGroup FolderGroup { get; }

        /// <summary>
        /// Folder 'known id'
        /// </summary>
        public KnownFolderType FolderId { get; }
    }
}
