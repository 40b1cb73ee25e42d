/*
 * Owns a DISM session handle as a SafeHandle, opening it in the constructor and closing it through
 * ReleaseHandle when the handle is disposed or finalized.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Core.Dism
{
    public class DismSessionNative : SafeHandleZeroOrMinusOneIsInvalid, Interfaces.Dism.IDismSessionNative
    {
        [DllImport(DismApiNative.DismDllName, CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismCloseSession(IntPtr session);

        [DllImport(DismApiNative.DismDllName, CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismOpenSession(string imagePath, string windowsDirectory, string systemDrive, out IntPtr session);

        public DismSessionNative(string imagePath) : base(true)
        {
            IntPtr handle;
            // If opening fails, HandleResult throws before SetHandle, so the object stays invalid
            // and ReleaseHandle has nothing to close.
            DismApiNative.HandleResult(DismOpenSession(imagePath, null, null, out handle));
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            // Reports success when there is no valid handle or when DismCloseSession returns S_OK.
            return IsInvalid || DismCloseSession(DangerousGetHandle()) == 0;
        }
    }
}
