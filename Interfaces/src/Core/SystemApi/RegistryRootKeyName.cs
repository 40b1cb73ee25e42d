namespace Interfaces.Core.SystemApi
{
    /// <summary>
    /// Identifies root hive (section) of the Windows registry.
    /// </summary>
    public enum RegistryRootKeyName
    {
        /// <summary>
        /// HKEY_CURRENT_USER – Data about the current user account.
        /// </summary>
        CurrentUser,

        /// <summary>
        /// HKEY_LOCAL_MACHINE – Data about the local machine.
        /// </summary>
        LocalMachine,

        /// <summary>
        /// HKEY_CLASSES_ROOT – Data about types.
        /// </summary>
        ClassesRoot,

        /// <summary>
        /// HKEY_USERS – Data about all user accounts. 
        /// </summary>
        Users,

        /// <summary>
        /// HKEY_PERFORMANCE_DATA – Performance data.
        /// </summary>
        PerformanceData,

        /// <summary>
        /// HKEY_CURRENT_CONFIG – Data about the current hardware profile.
        /// </summary>
        CurrentConfig
    }
}
