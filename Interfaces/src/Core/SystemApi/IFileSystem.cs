/*
 * Groups the directory, file and path wrappers, plus a symlink-only delete.
 */
namespace Interfaces.Core.SystemApi
{
    public interface IFileSystem
    {
        IDirectory Directory { get; }
        IFile File { get; }
        IPath Path { get; }
        void DeleteIfSymlink(string filePath);
    }
}
