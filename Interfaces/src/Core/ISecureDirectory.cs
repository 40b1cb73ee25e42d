using System;
using System.IO;

namespace Interfaces.Core
{
    /// <summary>
    /// Disposing is expected to clean up the directory, so keep the instance alive while files in
    /// it are used.
    /// </summary>
    public interface ISecureDirectory : IDisposable
    {
        /// <summary>
        /// Gets user created and secured destination directory
        /// </summary>
        string SecurePath { get; }

        /// <summary>
        /// Gets DirectoryInfo of secured directory
        /// </summary>
        DirectoryInfo DirectoryInfo { get; }
    }
}
