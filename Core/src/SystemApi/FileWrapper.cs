/*
 * Forwards each IFile call unchanged to the static File methods, a new FileStream, or ZipFile,
 * adding no checks, retries or error handling, so callers get the framework's own exceptions.
 */
using System.IO;
using System.Security.AccessControl;
using Interfaces.Core.SystemApi;

namespace Core.SystemApi
{
    /// <summary>
    /// Pass-through to System.IO.File and ZipFile so file operations can be replaced in tests.
    /// </summary>
    public class FileWrapper : IFile
    {
        /// <summary>
        /// With overwrite false, the copy throws if destFileName already exists.
        /// </summary>
        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Copy(sourceFileName, destFileName, overwrite);
        }

        /// <summary>
        /// The FileSecurity ACL is applied as the file is created, and bufferSize and options go
        /// straight to File.Create.
        /// </summary>
        public FileStream Create(string path, int bufferSize, FileOptions options, FileSecurity fileSecurity)
        {
            return File.Create(path, bufferSize, options, fileSecurity);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// There is no overwrite flag, so the move throws if newFileName already exists.
        /// </summary>
        public void Move(string path, string newFileName)
        {
            File.Move(path, newFileName);
        }

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public void ExtractFromZip(string archiveFilePath, string destinationPath)
        {
            // Throws if any extracted file already exists in the destination.
            System.IO.Compression.ZipFile.ExtractToDirectory(archiveFilePath, destinationPath);
        }

        public string[] ReadAllLines(string path)
        {
            return File.ReadAllLines(path);
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it; share sets what other handles
        /// may do with the file while it is open.
        /// </summary>
        public Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, mode, access, share);
        }
    }
}
