using System;

namespace Interfaces.Dism
{
    /// <summary>
    /// Represents dism session
    /// </summary>
    public interface IDismSession : IDisposable
    {
        /// <summary>
        /// Exposes the raw handle for native DISM calls.
        /// </summary>
        IDismSessionNative GetNative();

        void Close();
    }
}
