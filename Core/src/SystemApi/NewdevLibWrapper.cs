/*
 * Installs a driver package from an INF path through newdev.dll, returning 0 on success or the
 * Win32 error code otherwise, and reports whether a reboot is needed.
 */
using Interfaces.Core.SystemApi;
using System;
using System.Runtime.InteropServices;

namespace Core.SystemApi
{
    public class NewdevLibWrapper : INativeDriverInstaller
    {
        /// <summary>
        /// Passed as Flags when forceOnDevice is true, and 0 is passed otherwise.
        /// </summary>
        public const uint DIIRFLAG_FORCE_INF = 0x00000002;

        /// <summary>
        /// The search path limit loads newdev.dll from the system directory only.
        /// </summary>
        [DllImport("newdev.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern Boolean DiInstallDriver(
        [In] IntPtr HwndParent,
        [In] String FullInfPath,
        [In] UInt32 Flags,
        out Boolean NeedReboot
        );

        public int InstallDriver(string path, bool forceOnDevice, out bool needReboot)
        {
            // call the api
            if (DiInstallDriver(IntPtr.Zero, path, forceOnDevice ? DIIRFLAG_FORCE_INF : 0, out needReboot))
            {
                return 0; // Success
            }
            else
            {
                // SetLastError = true on the import is what keeps this error readable here.
                return Marshal.GetLastWin32Error();
            }
        }
    }
}
