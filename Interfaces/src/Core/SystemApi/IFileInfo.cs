/*
 * Exposes a file's existence and its settable attributes.
 */
using System.IO;
using System.Security.AccessControl;

namespace Interfaces.Core.SystemApi
{
    public interface IFileInfo
    {
        bool Exists { get; }
        FileAttributes Attributes { get; set; }
    }
}
