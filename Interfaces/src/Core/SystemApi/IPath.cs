/*
 * Mirrors System.IO.Path helpers behind an interface: combining paths, extracting directory, root,
 * file name and extension, full and temp paths, and random file names.
 */
namespace Interfaces.Core.SystemApi
{
    public interface IPath
    {
        string Combine(params string[] paths);
        string GetDirectoryName(string path);
        string GetTempPath();
        string GetPathRoot(string path);
        string GetRandomFileName();
        string GetFullPath(string path);
        string GetFileName(string path);
        string GetFileNameWithoutExtension(string path);
        string GetExtension(string path);
    }
}
