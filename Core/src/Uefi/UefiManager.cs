/*
 * Reads and writes UEFI firmware variables. It covers the RstOptaneConfig byte and the BootOrder
 * list, and it detects legacy BIOS systems. The constructor enables the system-environment
 * privilege on the process token, and the firmware calls here depend on that step. Moving Windows
 * Boot Manager to the front reads BootOrder and looks up each Boot#### entry's description. It
 * then writes back the reordered list. Failures of privilege setup and RstOptaneConfig access
 * throw UefiManagerException, while boot-order reads and writes report failure through return
 * values.
 */
using Interfaces.Core;
using Interfaces.Core.Uefi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Core.Uefi
{
    public class UefiManager : IUefiManager
    {
        #region WinAPI variables
        /// <summary>
        /// Not existing UEFI variable guid.
        /// In case of retriving this variable GetLastError returns
        /// ERROR_INVALID_FUNCTION (1) if UEFI system is legacy system
        /// or other value (e.g. ERROR_INVALID_VARIABLE (0x4BC)) if
        /// UEFI system is UEFI type (causes system error beeping sound)
        /// Always remember to call SetPrivilege before using.
        /// </summary>
        private const string EfiNotExistingVariableGuid = "{00000000-0000-0000-0000-000000000000}";

        /// <summary>
        /// EFI_GLOBAL_VARIABLE is defined in the UEFI 2.8 specification.
        /// This GUID is the name of the EFI group in the UEFI 2.8 specification that contains
        /// standard variables that are used during boot.
        /// </summary>
        private const string EfiGlobalVariableGuid = "{8BE4DF61-93CA-11d2-AA0D-00E098032B8C}";

        /// <summary>
        /// RST&Optane Storage UEFI Variable GUID
        /// </summary>
        private const string RstOptaneConfigGuid = "{4DA4F952-2516-4D06-8975-65036403A8C7}";
        #endregion

        #region Variables name
        /// <summary>
        /// Variable name for not existing variable used in legacy system check
        /// </summary>
        private const string EfiNotExistingVariableName = "";

        /// <summary>
        /// RST&Optane Driver UEFI Variable name
        /// </summary>
        private const string RstOptaneVariableName = "RstOptaneConfig";

        /// <summary>
        /// Variable name for storing an ordered list of the boot load option numbers
        /// </summary>
        private const string BootOrderVariableName = "BootOrder";

        /// <summary>
        /// EFI_LOAD_OPTION is defined in the UEFI 2.8 specification. It contains LoadOptionDescription 
        /// </summary>
        private const string WindowsBootManagerDescription = "windows boot manager";
        #endregion

        #region Win32 return values
        /// <summary>
        /// For functions retriving UEFI variable it means same as ERROR_INVALID_FUNCTION.
        /// This is windows system error code. It means, that running system is legacy system
        /// and therefore it does not support UEFI functionality.
        /// </summary>
        private const int ErrorInvalidFunction = 1;
        #endregion

        #region UEFI Internal variables
        /// <summary>
        /// Privilege string needed to be acquired to read/write UEFI variables
        /// </summary>
        private const string SeSystemEnvironmentName = "SeSystemEnvironmentPrivilege";
        #endregion

        /// <summary>
        /// Construction throws UefiManagerException if the privilege can't be enabled, and
        /// SetPrivilege's bool result is ignored.
        /// </summary>
        public UefiManager()
        {
            SetPrivilege(SeSystemEnvironmentName);
        }

        /// <summary>
        /// Every get reads the firmware again and returns a new object. Changing the returned
        /// object writes nothing until it is assigned back.
        /// </summary>
        public IRstConfig RstConfig
        {
            get
            {
                return GetRstConfig();
            }
            set
            {
                SetRstConfig(value);
            }
        }

        public bool CheckIfUefiBasedSystem()
        {
            // The call's return value is ignored and only the last error is inspected.
            // ERROR_INVALID_FUNCTION means no UEFI, and every other outcome counts as UEFI.
            NativeMethods.GetFirmwareEnvironmentVariable(EfiNotExistingVariableName, EfiNotExistingVariableGuid, IntPtr.Zero, 0);
            if (Marshal.GetLastWin32Error() == ErrorInvalidFunction)
            {
                return false;
            }
            return true;
        }

        public bool CheckIfRstConfigVariablePresent()
        {
            try
            {
                // Any failure, not only an absent variable, yields false.
                GetRstConfig();
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool IsWindowsManagerAtBoot0()
        {
            // This throws when no Windows Boot Manager entry exists, including when BootOrder is
            // empty, so false means only that another entry comes first.
            var windowsBootManagerNumber = GetWindowsBootManagerNumber();
            return GetBootNumbers().FirstOrDefault() == windowsBootManagerNumber;
        }

        public bool SetWindowsBootManagerAtBoot0()
        {
            var windowsBootManagerNumber = GetWindowsBootManagerNumber();
            // Worked case: order [3, 1, 0] with the manager at 0. Removing it gives [3, 1], and
            // inserting it at the front gives [0, 3, 1]. Remove drops only the first occurrence.
            var bootNumbers = GetBootNumbers().ToList();
            bootNumbers.Remove(windowsBootManagerNumber);
            bootNumbers.Insert(0, windowsBootManagerNumber);
            // A firmware write failure returns false instead of throwing.
            return SetBootNumbers(bootNumbers);
        }

        private RstConfig GetRstConfig()
        {
            var buffer = IntPtr.Zero;
            var config = default(byte);
            try
            {
                buffer = Marshal.AllocHGlobal(1);
                // The buffer is a single byte. A stored value longer than one byte doesn't fit,
                // the call then returns 0, and that is treated as failure.
                if (NativeMethods.GetFirmwareEnvironmentVariable(RstOptaneVariableName, RstOptaneConfigGuid, buffer, 1) == 0)
                {
                    int hr = Marshal.GetHRForLastWin32Error();
                    throw new UefiManagerException(InternalErrorCode.UefiManager_UnableToGetRstConfig, "Unable to get 'RstOptaneConfig' environment variable", Marshal.GetExceptionForHR(hr));
                }
                config = Marshal.ReadByte(buffer);
            }
            catch (UefiManagerException)
            {
                throw;
            }
            catch(Exception e)
            {
                throw new UefiManagerException(InternalErrorCode.UefiManager_UnableToGetRstConfig, "Unable to get 'RstOptaneConfig' environment variable", e);
            }
            finally
            {
                // FreeHGlobal on IntPtr.Zero does nothing, so this is harmless if the allocation
                // failed.
                Marshal.FreeHGlobal(buffer);
            }

            return new RstConfig(config);
        }

        private void SetRstConfig(IRstConfig rstConfig)
        {
            var buffer = IntPtr.Zero;
            bool success = false;
            int hr = 0;
            try
            {
                buffer = Marshal.AllocHGlobal(1);
                Marshal.WriteByte(buffer, rstConfig.Value);

                success = NativeMethods.SetFirmwareEnvironmentVariable(RstOptaneVariableName, RstOptaneConfigGuid, buffer, 1);
                if (!success)
                {
                    // The error is read right after the call, before other calls can overwrite the
                    // last error.
                    hr = Marshal.GetHRForLastWin32Error();
                }
            }
            catch (Exception e)
            {
                throw new UefiManagerException(InternalErrorCode.UefiManager_UnableToSetRstConfig, "Unable to set 'RstOptaneConfig' environment variable", e);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            // The throw sits outside the try, so the catch above doesn't wrap it a second time.
            if (!success)
            {
                throw new UefiManagerException(InternalErrorCode.UefiManager_UnableToSetRstConfig, "Unable to set 'RstOptaneConfig' environment variable", Marshal.GetExceptionForHR(hr));
            }
        }

        /// <summary>
        /// The current Windows process maybe has not standard UEFI functions privileges.
        /// This function requests and set the privilege to be allowed to manage UEFI variables.  
        /// </summary>
        /// <param name="privilege">Privilege string to be set</param>
        /// <returns>bool value indicates whether privilege has been enabled</returns>
        private bool SetPrivilege(string privilege)
        {
            var tokenPrivilegesSet = false;
            var tokenHandle = IntPtr.Zero;
            var privilegeValue = new NativeMethods.LUID();
            // Resolves the privilege name to the LUID used by the token call.
            if (!NativeMethods.LookupPrivilegeValue(null, privilege, ref privilegeValue))
            {
                var hr = Marshal.GetHRForLastWin32Error();
                Exception e = Marshal.GetExceptionForHR(hr);
                throw new UefiManagerException(InternalErrorCode.UefiManager_SetPrivilegeFailed, "LookupPrivilegeValue failed", e);
            }

            var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            if (currentProcess.Handle == IntPtr.Zero)
            {
                throw new UefiManagerException(InternalErrorCode.UefiManager_SetPrivilegeFailed, "Unable to get current process handle");
            }

            if (NativeMethods.OpenProcessToken(currentProcess.Handle,
                NativeMethods.TokenAdjustPrivileges | NativeMethods.TokenQuery, ref tokenHandle) == 0)
            {
                var hr = Marshal.GetHRForLastWin32Error();
                Exception e = Marshal.GetExceptionForHR(hr);
                throw new UefiManagerException(InternalErrorCode.UefiManager_SetPrivilegeFailed, "OpenProcessToken failed", e);
            }

            // LowPart, HighPart and the enabled attribute form the one entry that PrivilegeCount 1
            // describes.
            var tokenPrivileges = new NativeMethods.TOKEN_PRIVILEGES
            {
                PrivilegeCount = 1,
                Privileges = new[]
                {
                    privilegeValue.LowPart,
                    privilegeValue.HighPart,
                    NativeMethods.SePrivilegeEnabled
                }
            };

            var ptrTokenPrivileges = IntPtr.Zero;
            try
            {
                var size = Marshal.SizeOf<NativeMethods.TOKEN_PRIVILEGES>();
                ptrTokenPrivileges = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(tokenPrivileges, ptrTokenPrivileges, true);

                var retVal = NativeMethods.AdjustTokenPrivileges(
                    tokenHandle,
                    0,
                    ptrTokenPrivileges,
                    size,
                    IntPtr.Zero,
                    IntPtr.Zero);

                var lastErrorCode = Marshal.GetLastWin32Error();
                // Both checks are needed, because the call can return nonzero with a last error
                // set when the privilege wasn't assigned.
                if ((retVal != 0) && (lastErrorCode == 0))
                {
                    tokenPrivilegesSet = true;
                }
                else
                {
                    var hr = Marshal.GetHRForLastWin32Error();
                    Exception ex = Marshal.GetExceptionForHR(hr);
                    throw new UefiManagerException(InternalErrorCode.UefiManager_SetPrivilegeFailed, "AdjustTokenPrivileges failed", ex);
                }
            }
            catch (UefiManagerException e)
            {
                // Rethrows with the original stack trace and stops the general catch from
                // relabeling this as an allocation failure.
                ExceptionDispatchInfo.Capture(e).Throw();
            }
            catch (Exception e)
            {
                throw new UefiManagerException(InternalErrorCode.UefiManager_SetPrivilegeFailed, "Memory allocation for token privileges failed", e);
            }
            finally
            {
                // The buffer and token are released whether the adjustment succeeds or throws.
                Marshal.FreeHGlobal(ptrTokenPrivileges);
                if (tokenHandle != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(tokenHandle);
                }
            }

            // Every failure path throws, so this returns only true.
            return tokenPrivilegesSet;
        }

        private ushort[] GetBootNumbers()
        {
            var pBuffer = Marshal.AllocHGlobal(Marshal.SizeOf<NativeMethods.BootNumbers>());
            try
            {
                // MaxBootNumbers is passed as the byte size, so at most 100 two-byte entries are
                // read. On failure, retrieved is 0 and the result is an empty array, with no
                // exception.
                var retrieved = NativeMethods.GetFirmwareEnvironmentVariable(BootOrderVariableName, EfiGlobalVariableGuid, pBuffer, NativeMethods.MaxBootNumbers);
                var bootNumbers = Marshal.PtrToStructure<NativeMethods.BootNumbers>(pBuffer);
                // The byte count becomes an entry count. For example, 6 bytes give the first 3
                // numbers, and slots past them are dropped.
                int count = (int)retrieved / sizeof(ushort);
                return bootNumbers.bootNumbers.Take(count).ToArray();
            }
            finally
            {
                Marshal.FreeHGlobal(pBuffer);
            }
        }

        private bool SetBootNumbers(IEnumerable<ushort> bootNumbers)
        {
            var numbers = bootNumbers.ToArray();
            // Each entry is two bytes, so [0, 3, 1] becomes 6 bytes. BlockCopy keeps the machine's
            // byte order.
            var size = numbers.Length * sizeof(ushort);
            var buffer = new byte[size];
            var pBuffer = IntPtr.Zero;
            try
            {
                pBuffer = Marshal.AllocHGlobal(size);
                Buffer.BlockCopy(numbers, 0, buffer, 0, size);
                Marshal.Copy(buffer, 0, pBuffer, size);
                // The size is never 0 here, because the only caller always inserts the manager's
                // number.
                return NativeMethods.SetFirmwareEnvironmentVariable(BootOrderVariableName, EfiGlobalVariableGuid, pBuffer, (uint)size);
            }
            finally
            {
                Marshal.FreeHGlobal(pBuffer);
            }
        }

        private string GetBootDescription(ushort number)
        {
            var pBuffer = Marshal.AllocHGlobal(NativeMethods.BootRecordMaxSize);
            try
            {
                // Variable names use four upper-case hex digits, so number 10 reads "Boot000A".
                var retrieved = NativeMethods.GetFirmwareEnvironmentVariable($"Boot{number:X4}", EfiGlobalVariableGuid, pBuffer, NativeMethods.BootRecordMaxSize);
                if (retrieved == 0)
                {
                    // An unreadable entry gives an empty description, which never matches the
                    // manager's name.
                    return string.Empty;
                }

                // The extra byte lets the last character read stay inside the array. A description
                // with no zero terminator makes the reader run past the record and throw
                // EndOfStreamException.
                var bootRecord = new byte[retrieved + 1];
                Marshal.Copy(pBuffer, bootRecord, 0, (int)retrieved);

                using (var stream = new MemoryStream(bootRecord))
                using (var reader = new BinaryReader(stream))
                {
                    // The record starts with 4 bytes of attributes and 2 bytes of path-list
                    // length, and then the UTF-16 description ends at a zero character.
                    reader.ReadUInt32(); // attributes
                    reader.ReadUInt16(); // file path length
                    var builder = new StringBuilder();
                    for (int i = 0; i < retrieved; i++)
                    {
                        var character = reader.ReadUInt16();
                        if (character == 0)
                        {
                            break;
                        }
                        // Each 16-bit code unit becomes one char.
                        builder.Append(Convert.ToChar(character));
                    }
                    return builder.ToString();
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pBuffer);
            }
        }

        private ushort GetWindowsBootManagerNumber()
        {
            var bootNumbers = GetBootNumbers();
            foreach (var bootNumber in bootNumbers)
            {
                // The match ignores case, so "Windows Boot Manager" matches. The first matching
                // entry in boot order wins.
                if (GetBootDescription(bootNumber).ToLower().Equals(WindowsBootManagerDescription))
                {
                    return bootNumber;
                }
            }

            // Reached when no entry matches, including when BootOrder is empty or unreadable.
            throw new UefiManagerException(InternalErrorCode.UefiManager_WindowsBootManagerNotFound, "Windows Boot Manager not found");
        }
    }
}
