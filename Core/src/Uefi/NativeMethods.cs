/*
 * Declares the Win32 imports and structures used to enable a token privilege and to read and write
 * UEFI firmware variables.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Core.Uefi
{
    internal class NativeMethods
    {
        /// <summary>
        /// The attribute that marks a privilege as enabled in TOKEN_PRIVILEGES.
        /// </summary>
        internal const int SePrivilegeEnabled = 0x00000002;

        /// <summary>
        /// Access rights requested on the process token: adjusting privileges and querying.
        /// </summary>
        internal const int TokenAdjustPrivileges = 0x0020;

        internal const int TokenQuery = 0x00000008;

        /// <summary>
        /// Sets the length of the BootNumbers array. UefiManager also passes it as the byte size
        /// when reading BootOrder.
        /// </summary>
        internal const int MaxBootNumbers = 200;

        /// <summary>
        /// The size, in bytes, of the buffer used to read one Boot#### record.
        /// </summary>
        internal const int BootRecordMaxSize = 1000;

        /// <summary>
        /// Returns the number of bytes stored in the buffer, or 0 on failure, with the reason left
        /// in the last error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint GetFirmwareEnvironmentVariable(
            string lpName,
            string lpGuid,
            IntPtr pBuffer,
            uint nSize);

        /// <summary>
        /// Writes nSize bytes from the buffer as the variable's value.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool SetFirmwareEnvironmentVariable(
            string lpName,
            string lpGuid,
            IntPtr pBuffer,
            uint nSize);

        // Use interop to call the OpenProcessToken function.
        [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true), SuppressUnmanagedCodeSecurity]
        internal static extern int OpenProcessToken(
            IntPtr ProcessHandle,
            int DesiredAccess,
            ref IntPtr TokenHandle);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true), SuppressUnmanagedCodeSecurity]
        internal static extern bool CloseHandle(IntPtr handle);

        // Use interop to call the AdjustTokenPrivileges function.
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true), SuppressUnmanagedCodeSecurity]
        internal static extern int AdjustTokenPrivileges(
            IntPtr TokenHandle,
            int DisableAllPrivileges,
            IntPtr NewState,
            int BufferLength,
            IntPtr PreviousState,
            IntPtr ReturnLength);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true), SuppressUnmanagedCodeSecurity]
        internal static extern bool LookupPrivilegeValue([MarshalAs(UnmanagedType.LPTStr)] string lpSystemName,
                                                         [MarshalAs(UnmanagedType.LPTStr)] string lpName,
                                                         ref LUID lpLuid);

        /// <summary>
        /// Sequential layout of the two 32-bit halves of a LUID.
        /// </summary>
        internal struct LUID
        {
            internal int LowPart;
            internal int HighPart;
        }

        /// <summary>
        /// The three ints after the count form one LUID_AND_ATTRIBUTES entry (LowPart, HighPart,
        /// Attributes), so this layout holds exactly one privilege.
        /// </summary>
        internal struct TOKEN_PRIVILEGES
        {
            internal int PrivilegeCount;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal int[] Privileges;
        }

        /// <summary>
        /// Holds 200 ushorts, which is 400 bytes.
        /// </summary>
        internal struct BootNumbers
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxBootNumbers)]
            public ushort[] bootNumbers;
        }
    }
}
