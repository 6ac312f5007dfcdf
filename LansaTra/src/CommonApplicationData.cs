/*
 * Creates a company folder under the machine-wide common application data folder, with an
 * application folder inside it, and exposes their paths. The constructor strips slashes,
 * backslashes and dots from both names so each stays one path segment. It then creates whichever
 * folders are missing and grants Authenticated Users modify rights on the new ones.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace LansaTra
{
    public class CommonApplicationData
    {
        static readonly string _directory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        private readonly string _applicationFolder;
        private readonly string _companyFolder;

        public CommonApplicationData(string companyFolder, string applicationFolder)
        {
            // For example "A.B/C" becomes "ABC", so a name cannot climb with ".." or add
            // subfolders.
            _companyFolder = companyFolder.Replace(@"\", "").Replace(@"/", "").Replace(".", "");
            _applicationFolder = applicationFolder.Replace(@"\", "").Replace(@"/", "").Replace(".", "");
            CreateFolders();
        }

        public string ApplicationFolderPath
        {
            get
            {
                return Path.Combine(CompanyFolderPath, _applicationFolder);
            }
        }
 
        public string CompanyFolderPath
        {
            get
            {
                return Path.Combine(_directory, _companyFolder);
            }
        }

        /// <summary>
        /// Access rules are set only on folders this call creates; existing folders keep theirs.
        /// </summary>
        void CreateFolders()
        {
            SecurityIdentifier authenticatedUsers = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);

            if (!Directory.Exists(CompanyFolderPath))
            {
                var dirInfo = Directory.CreateDirectory(CompanyFolderPath);

                var companyDirSec = dirInfo.GetAccessControl();
                // Has no inheritance flags, so the rule covers the company folder itself only.
                var companyRule = new FileSystemAccessRule(authenticatedUsers, FileSystemRights.Modify, AccessControlType.Allow);
                companyDirSec.ModifyAccessRule(AccessControlModification.Add, companyRule, out _);

                dirInfo.SetAccessControl(companyDirSec);
            }

            // Create the application folder if it doesn't exist
            if (!Directory.Exists(ApplicationFolderPath))
            {
                var dirInfo = Directory.CreateDirectory(ApplicationFolderPath);
                var appDirSec = dirInfo.GetAccessControl();

                // Uses container and object inheritance with InheritOnly, so the rule applies to
                // files and subfolders created inside, not to the application folder itself.
                var appRule = new FileSystemAccessRule(authenticatedUsers, FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                appDirSec.ModifyAccessRule(AccessControlModification.Add, appRule, out _);

                dirInfo.SetAccessControl(appDirSec);
            }
        }

        public override string ToString()
        {
            return this.ApplicationFolderPath;
        }
    }
}
