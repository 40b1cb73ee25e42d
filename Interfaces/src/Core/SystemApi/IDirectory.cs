/*
 * Wraps directory operations behind an interface: creation with or without a DirectorySecurity,
 * recursive or flat delete, existence, ACL get and set, parent lookup and file listing.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace Interfaces.Core.SystemApi
{
    public interface IDirectory
    {
        DirectoryInfo CreateDirectory(string path);
        DirectoryInfo CreateDirectory(string directoryPath, DirectorySecurity directorySecurity);
        void Delete(string path, bool recursive);
        bool Exists(string path);
        void SetAccessControl(string dir, DirectorySecurity directorySecurity);
        DirectorySecurity GetAccessControl(string dir);
        DirectoryInfo GetParent(string dir);
        IEnumerable<string> GetFiles(string directory);
    }
}
