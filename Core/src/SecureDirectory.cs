/*
 * Provides a directory whose ACL grants full control only to Administrators and LocalSystem. The
 * directory is either a new random folder under the temp path or a given path. A given path that
 * already exists has its inherited and explicit rules stripped, and the admin rules are then
 * added. A failure during setup surfaces as a SetupException with the Unknown code, wrapping the
 * original error. Dispose deletes the directory and everything in it.
 */
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Core
{
    public sealed class SecureDirectory : ISecureDirectory
    {
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Creates a fresh directory under the temp path, and both SecurePath and DirectoryInfo are
        /// set.
        /// </summary>
        public SecureDirectory(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            CreateSecureTempDirectory();
        }

        /// <summary>
        /// Secures the given path. SecurePath keeps dir exactly as passed, and DirectoryInfo is
        /// left unset on this path.
        /// </summary>
        public SecureDirectory(IFileSystem fileSystem, string dir)
        {
            _fileSystem = fileSystem;
            SecurePath = dir;
            
            try
            {
                if (!_fileSystem.Directory.Exists(dir))
                {
                    CreateSecureDirectory(dir);
                }
                else
                {
                    var directoryInfo = new DirectoryInfo(dir);
                    var directorySecurity = directoryInfo.GetAccessControl();
                    // The rules are read before protection is changed, so the collection names
                    // every identity that had an explicit or inherited rule. Purging each of those
                    // identities afterwards leaves only the admin rules added below.
                    var directoryAclCollection =
                        directorySecurity.GetAccessRules(true, true, typeof(NTAccount));

                    //disables inheritance from the roots dirs and clears all inherited ACLs
                    directorySecurity.SetAccessRuleProtection(true, false);

                    //removes all local (non-inherited) ACLs
                    foreach (FileSystemAccessRule fileSystemRule in directoryAclCollection)
                    {
                        // PurgeAccessRules drops every Allow and Deny rule for that identity, not
                        // only the one rule being looped over.
                        directorySecurity.PurgeAccessRules(fileSystemRule.IdentityReference);
                    }

                    //add full rights to administrators and system
                    foreach (var ace in CreateAdminAccessRules())
                    {
                        directorySecurity.AddAccessRule(ace);
                    }

                    //sets back all changes to the security sttributes of directory
                    directoryInfo.SetAccessControl(directorySecurity);
                }
            }
            catch (Exception e)
            {
                // This also catches the SetupException from CreateSecureDirectory. Its specific
                // code then survives only in the inner exception.
                throw new SetupException(InternalErrorCode.Unknown, "Creating secure directory failed", e);
            }
        }

        public string SecurePath { get; private set; }

        public DirectoryInfo DirectoryInfo { get; private set; }

        private void CreateSecureTempDirectory()
        {
            try
            {
                // The name joins a random file name with the hex hash of the current tick count,
                // which makes a clash with an existing folder unlikely.
                var directoryName = $"{_fileSystem.Path.GetRandomFileName()}.{DateTime.Now.Ticks.GetHashCode():x}";
                var dir = _fileSystem.Path.GetFullPath(_fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), directoryName));
                // If a folder with the generated name exists, it is deleted first, so the
                // directory is always created new with the admin ACL applied at creation.
                if (_fileSystem.Directory.Exists(dir))
                {
                    _fileSystem.Directory.Delete(dir, true);
                }

                DirectoryInfo = CreateSecureDirectory(dir);
                // SecurePath takes the full name of the created folder.
                SecurePath = DirectoryInfo.FullName;
            }
            catch (Exception e)
            {
                throw new SetupException(InternalErrorCode.Unknown, "Creating secure directory failed", e);
            }
        }

        private DirectoryInfo CreateSecureDirectory(string directoryPath)
        {
            try
            {
                // The ACL is applied at creation, so the folder never exists with the default
                // rules.
                return _fileSystem.Directory.CreateDirectory(directoryPath, CreateAdminDirectorySecurity());
            }
            catch (Exception e)
            {
                throw new SetupException(InternalErrorCode.SecureDirectory_CreatingSecureDirFailed, "Creating secure directory failed", e);
            }
        }

        private static DirectorySecurity CreateAdminDirectorySecurity()
        {
            var directorySecurity = new DirectorySecurity();

            foreach (var ace in CreateAdminAccessRules())
            {
                directorySecurity.AddAccessRule(ace);
            }

            return directorySecurity;
        }

        /// <summary>
        /// Builds two rules, one for Administrators and one for LocalSystem. Each grants full
        /// control and is inherited by subfolders and files.
        /// </summary>
        private static IEnumerable<FileSystemAccessRule> CreateAdminAccessRules()
        {
            var accessRules = new List<FileSystemAccessRule>();

            foreach (var adminSid in new[] { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid })
            {
                // The SID is built from its well-known type, so it doesn't depend on localized
                // account names.
                var sid = new SecurityIdentifier(adminSid, null);
                accessRules.Add(new FileSystemAccessRule(
                        sid.Translate(typeof(SecurityIdentifier)),
                        FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow));
            }

            return accessRules;
        }

        /// <summary>
        /// Every error is swallowed, so Dispose never throws even if the folder is locked or
        /// already gone.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_fileSystem.Directory.Exists(SecurePath))
                {
                    _fileSystem.Directory.Delete(SecurePath, true);
                }
            }
            catch
            {
            }        
        }
    }
}
