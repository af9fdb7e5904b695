/*
 * Copies the owner SID of one file-system entry onto another. For each side, directory or file ACL
 * calls are chosen by whether the path is an existing folder. Only the Owner section is read and
 * written, so the destination's access rules are left as they are.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BackupAndRestoration.Helpers.Win32
{
    static class File
    {
        /// <summary>
        /// Gives the destination the owner of the source (a restored file keeps the owner of its backup)
        /// </summary>
        public static void SetFileOrFolderOwner(string source, string destination)
        {
            FileSystemSecurity sourceSecurity = System.IO.Directory.Exists(source)
                ? (FileSystemSecurity)System.IO.Directory.GetAccessControl(source, AccessControlSections.Owner)
                : System.IO.File.GetAccessControl(source, AccessControlSections.Owner);
            // The owner is read as a SecurityIdentifier, the form that SetOwner writes back to the
            // destination.
            IdentityReference owner = sourceSecurity.GetOwner(typeof(SecurityIdentifier));

            // A destination that is not an existing folder is handled as a file.
            if (System.IO.Directory.Exists(destination))
            {
                DirectorySecurity destinationSecurity = System.IO.Directory.GetAccessControl(destination, AccessControlSections.Owner);
                destinationSecurity.SetOwner(owner);
                System.IO.Directory.SetAccessControl(destination, destinationSecurity);
            }
            else
            {
                FileSecurity destinationSecurity = System.IO.File.GetAccessControl(destination, AccessControlSections.Owner);
                destinationSecurity.SetOwner(owner);
                System.IO.File.SetAccessControl(destination, destinationSecurity);
            }
        }
    }
}
