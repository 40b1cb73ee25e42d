using System.Runtime.InteropServices;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core.SystemApi
{
    /// <summary>
    /// Wraps the Win32 global atom table, whose entries are visible system-wide and outlive this
    /// process, so they serve as named markers between runs or processes.
    /// </summary>
    public class GlobalAtomApi : IGlobalAtomApi
    {
        private readonly ILogger _logger;
        private const InternalErrorCode _atomError = InternalErrorCode.SystemApi_UnexpectedErrorCodeReturned;

        public GlobalAtomApi(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Adds a string to the global atom table and returns a unique value. 
        /// The returned value has no relation to any PID.
        /// </summary>
        /// <param name="name">Global atom name</param>
        /// <returns>16-bit value from GlobalAddAtom function</returns>
        public GlobalAtom SetAtom(string name)
        {
            // A zero return is the only failure signal; the error code must be read immediately,
            // before any other call can overwrite it.
            var result = GlobalAddAtom(name);
            if (result == 0)
            {
                var error = Marshal.GetLastWin32Error();

                throw new SystemApiException(_atomError,
                    string.Format("Global add atom failed. Win32 error: {0}",
                        error));
            }

            _logger.Info("Set global atom " + name);
            return new GlobalAtom(result, name);
        }

        /// <summary>
        /// Searches the global atom table for the specified character string 
        /// and retrieves the atom value (identifier) associated with that character string.
        /// </summary>
        /// <param name="name">Global atom name</param>
        /// <returns>16-bit integer value (atom) for the specified character string.</returns>
        public GlobalAtom FindAtom(string name)
        {
            // Zero means either "not present" or a real failure, so the last error decides which.
            var atomId = GlobalFindAtom(name);
            if (atomId == 0)
            {
                var lastError = Marshal.GetLastWin32Error();
                // A missing atom is an expected outcome and yields null rather than an exception.
                if(lastError == (int)WindowsError.FILE_NOT_FOUND)
                {
                    _logger.Info("Global atom not found " + name);
                    return null;
                }

                throw new SystemApiException(_atomError,
                    string.Format("Global find atom failed. Win32 error: {0}",
                        lastError));
            }


            _logger.Info("Global atom " + name + " found");
            return new GlobalAtom(atomId, name);
        }

        /// <summary>
        /// Decrements the reference count of a global atom.
        /// When the reference count reaches zero, the string associated with the global atom is deleted from the global atom table.
        /// </summary>
        /// <param name="name">Global atom name</param>
        public void DeleteAtom(string name)
        {
            // Looking the atom up first turns deleting a name that was never set into a no-op.
            var result = FindAtom(name);
            if (result != null)
            {
                var atomId = result.Id;
                // GlobalDeleteAtom reports failure only through the last error, so it is cleared
                // first; otherwise a stale code from the earlier lookup would look like a delete
                // failure.
                SetLastError(0);
                GlobalDeleteAtom(atomId);

                var error = Marshal.GetLastWin32Error();
                // A failed delete is only logged, never thrown, so cleanup continues.
                if (error != 0)
                {
                    _logger.Warn(string.Format("Error removing global atom {0}, error code: {1}", name, error));
                    return;
                }

                _logger.Info("Removed global atom " + name);
            }
        }

        /// <summary>
        /// Auto charset picks the Unicode entry point on Windows NT, matching LPTStr.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U2)]
        private static extern ushort GlobalAddAtom(
           [MarshalAs(UnmanagedType.LPTStr)] string lpString); // Pointer string to add 

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U2)]
        private static extern ushort GlobalFindAtom(
            [MarshalAs(UnmanagedType.LPTStr)] string lpString); // Pointer to the null-terminated atom string.

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U2)]
        private static extern ushort GlobalDeleteAtom(
            [MarshalAs(UnmanagedType.U2)] ushort nAtom); // Atom value

        // Use this function to clear old errors
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern void SetLastError(uint dwErrorCode);
    }
}
