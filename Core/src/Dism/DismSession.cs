using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Core.Dism
{
    /// <summary>
    /// Interops opened DISM session.
    /// </summary>
    public class DismSession : SafeHandleZeroOrMinusOneIsInvalid
    {
        [DllImport(DismApi.DismDllName, CharSet = CharSet.Unicode, EntryPoint = "DismCloseSession")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismCloseSession(IntPtr session);

        [DllImport(DismApi.DismDllName, CharSet = CharSet.Unicode, EntryPoint = "DismOpenSession")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismOpenSession(string imagePath, string windowsDirectory, string systemDrive, out IntPtr session);

        /// <summary>
        /// Initializes a new instance of the <see cref="DismSession"/> class.
        /// </summary>
        /// <param name="imagePath">Image root (online or mounted online or mounted offline).</param>
        public DismSession(string imagePath) : base(true)
        {
            IntPtr session;
            // The HRESULT is not checked; if opening fails, the handle stays zero, so it counts as
            // invalid and ReleaseHandle will not close it.
            DismOpenSession(imagePath, null, null, out session);
            SetHandle(session);
        }

        /// <inheritdoc/>
        protected override bool ReleaseHandle()
        {
            // An invalid handle counts as released; otherwise release succeeds only when
            // DismCloseSession returns 0.
            return IsInvalid || DismCloseSession(DangerousGetHandle()) == 0;
        }
    }
}
