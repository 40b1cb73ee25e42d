using System;

namespace Interfaces.Core
{
    /// <summary>
    /// Dispose when done so the secured file is released.
    /// </summary>
    public interface ISecureFile : IDisposable
    {
        /// <summary>
        /// Gets user created and secured path to file
        /// </summary>
        string SecurePath { get; }
    }
}
