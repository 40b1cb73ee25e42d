/*
 * Gathers the file, directory and path wrappers behind one IFileSystem and adds removal of
 * reparse-point files.
 */
using System.IO;
using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    public class FileSystem : IFileSystem
    {
        /// <summary>
        /// The wrappers are static, so every FileSystem instance shares the same three objects.
        /// </summary>
        private static readonly FileWrapper _fileWrapper = new FileWrapper();
        private static readonly DirectoryWrapper _directoryWrapper = new DirectoryWrapper();
        private static readonly PathWrapper _pathWrapper = new PathWrapper();

        public IFile File => _fileWrapper;
        public IDirectory Directory => _directoryWrapper;

        public IPath Path => _pathWrapper;

        public void DeleteIfSymlink(string filePath)
        {
            IFileInfo file = new FileInfoWrapper(filePath);
            // A missing path or an ordinary file is left alone. Any reparse point qualifies, not
            // only symbolic links.
            if (file.Exists && file.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                File.Delete(filePath);
            }
        }
    }
}
