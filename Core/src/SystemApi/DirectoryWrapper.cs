/*
 * Passes each directory operation straight to System.IO.Directory behind IDirectory, so code using
 * the interface can be given another implementation.
 */
using Interfaces.Core.SystemApi;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace Core.SystemApi
{
    public class DirectoryWrapper : IDirectory
    {
        public DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The ACL is set as the folder is created. If the folder already exists, it is returned
        /// unchanged.
        /// </summary>
        public DirectoryInfo CreateDirectory(string directoryPath, DirectorySecurity directorySecurity)
        {
            return Directory.CreateDirectory(directoryPath, directorySecurity);
        }

        public void Delete(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Replaces the folder's whole ACL with the given security object.
        /// </summary>
        public void SetAccessControl(string dir, DirectorySecurity directorySecurity)
        {
            Directory.SetAccessControl(dir, directorySecurity);
        }

        public DirectorySecurity GetAccessControl(string dir)
        {
            return Directory.GetAccessControl(dir);
        }

        public DirectoryInfo GetParent(string dir)
        {
            return Directory.GetParent(dir);
        }

        /// <summary>
        /// Lists only files directly in the folder, as full paths, and not those in subfolders.
        /// </summary>
        public IEnumerable<string> GetFiles(string directory)
        {
            return Directory.GetFiles(directory);
        }
    }
}
