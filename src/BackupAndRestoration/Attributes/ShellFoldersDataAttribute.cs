using System;
using static BackupAndRestoration.Globals.Enumerations;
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
            // Known-folder form. IsPublic follows folderType here. RegistryValueName and
            // DefaultPath stay null, and SpecialFolder keeps its enum default.
            FolderId = folderId;
            FolderType = folderType;
            FolderGroup = foldersGroup;
            IsPublic = (folderType == ShellFolderType.Public);
        }

        /// <summary>
        /// C'tor for a user's folder
        /// </summary>
        /// <param name="registryValueName">Name of the folder in the user's shell folders registry key</param>
        /// <param name="defaultPath">Default path, {0} is the user name</param>
        public ShellFoldersDataAttribute(string registryValueName, string defaultPath)
        {
            // User-folder form. IsPublic stays false, and FolderId and FolderGroup keep their enum
            // defaults, so only RegistryValueName and DefaultPath carry data.
            RegistryValueName = registryValueName;
            DefaultPath = defaultPath;
            FolderType = ShellFolderType.Private;
        }

        /// <summary>
        /// C'tor for a public folder
        /// </summary>
        /// <param name="specialFolder">The public special folder</param>
        public ShellFoldersDataAttribute(Environment.SpecialFolder specialFolder)
        {
            // Public special-folder form. RegistryValueName, DefaultPath, FolderId and FolderGroup
            // are left at their defaults.
            SpecialFolder = specialFolder;
            FolderType = ShellFolderType.Public;
            IsPublic = true;
        }

        /// <summary>
        /// Name of the folder in the user's shell folders registry key
        /// </summary>
        public string RegistryValueName { get; }

        /// <summary>
        /// Default path of the user's folder, {0} is the user name
        /// </summary>
        public string DefaultPath { get; }

        /// <summary>
        /// The public special folder
        /// </summary>
        public Environment.SpecialFolder SpecialFolder { get; }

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
