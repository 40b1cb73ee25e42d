namespace Interfaces.Core.SystemApi
{
    /// <summary>
    /// Error codes defined by Windows API
    /// </summary>
    /// <remarks>See https://msdn.microsoft.com/en-us/library/windows/desktop/ms681381(v=vs.85).aspx</remarks>
    public enum WindowsError
    {
        /// <summary>
        /// The values match Win32 error codes and are used as process exit codes, so do not
        /// renumber them.
        /// </summary>
        SUCCESS = 0,
        INVALID_FUNCTION = 1,
        FILE_NOT_FOUND = 2,
        PATH_NOT_FOUND = 3,
        ALREADY_EXISTS = 183,
        MORE_DATA = 234,
        NO_MORE_ITEMS = 259,

        // Error codes installer can return
        INSTALL_SERVICE_FAILURE = 1601, // Failed to access Windows Installer service
        /// <summary>
        /// Used as the default exit code when the user closes the wizard.
        /// </summary>
        INSTALL_USEREXIT = 1602, // User cancelled installation
        INSTALL_FAILURE = 1603, // Generic error where, in theory, some component could show a message box containing a specific error description
        INSTALL_ALREADY_RUNNING = 1618, // Another installation is already in progress
        INSTALL_PLATFORM_UNSUPPORTED = 1633, // Component not used on operating system installing on
        INVALID_COMMAND_LINE = 1639, // Invalid command line argument passed to MSI package 

        // Success codes (restart actions)
        SUCCESS_REBOOT_INITIATED = 1641, // A system restart was initiated and installation will resume once the machine has restarted
        /// <summary>
        /// 3010 counts as success; callers must not treat a nonzero code alone as failure.
        /// </summary>
        SUCCESS_REBOOT_REQUIRED = 3010, // Installation was successful but requires a restart to complete
        SUCCESS_RESTART_REQUIRED = 3011, // User requested to restart at a later time
    }
}
