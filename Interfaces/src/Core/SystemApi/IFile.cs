/*
 * Wraps file operations: copy with overwrite, secured creation with buffer size and FileOptions,
 * delete, move, existence, reading lines, zip extraction into a directory and opening a stream.
 */
using System.IO;
using System.Security.AccessControl;

namespace Interfaces.Core.SystemApi
{
    public interface IFile
    {
        void Copy(string sourceFileName, string destFileName, bool overwrite);
        FileStream Create(string path, int bufferSize, FileOptions options, FileSecurity fileSecurity);
        void Delete(string path);
        void Move(string path, string newFileName);
        bool Exists(string path);
        string[] ReadAllLines(string path);
        void ExtractFromZip(string archiverFileName, string destinationPath);
        Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share);
    }
}
