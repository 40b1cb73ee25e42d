/*
 * Exposes a System.IO.FileInfo's existence flag and attributes behind IFileInfo.
 */
using System.IO;
using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    public class FileInfoWrapper : IFileInfo
    {
        private FileInfo _fileInfo;
        public FileInfoWrapper(string fileName)
        {
            _fileInfo = new FileInfo(fileName);
        }
        /// <summary>
        /// FileInfo caches file state when first read and doesn't refresh on its own, so a
        /// long-lived wrapper can report stale values.
        /// </summary>
        public bool Exists => _fileInfo.Exists;

        public FileAttributes Attributes
        {
            get => _fileInfo.Attributes;
            set => _fileInfo.Attributes = value;
        }
    }
}
