/*
 * Enumerates internal failure causes, grouped by a component prefix such as InfParser_ or Setup_.
 * Some members carry ResourceKey, naming a message resource key, or Warning, which can carry its
 * own key; IErrorCodesHandler offers message translation, fatal-error filtering and warning data
 * templates over these codes.
 */
namespace Interfaces.Core
{
    public enum InternalErrorCode
    {
        Unknown = 0,
        /// <summary>
        /// Values after Unknown are implicit and sequential (this member is 1, the next 2, and so
        /// on), so inserting or reordering members renumbers every later code; add new members at
        /// the end wherever stored or compared numbers must stay stable.
        /// </summary>
        CommandLineParser_InsufficientNumberOfParameters,
        CommandLineParser_InvalidPath,
        CommandLineParser_NoFileNameInPath,
        CommandLineParser_ValidationFailed,
        CommandLineParser_MissingArgument,
        DriverRepository_DriverExtractFailed,
        DriverInstaller_DriverInstallFailed,
        InfParser_ReadingFileFailed,
        InfParser_TextToParseNullOrEmpty,
        InfParser_SectionNotFound,
        InfParser_SectionNameNullOrEmpty,
        InfParser_DriverVersionLineNullOrEmpty,
        InfParser_DriverVersionParseFailed,
        InfParser_DriverVersionDateParseFailed,
        InfParser_ManufacturerSectionLineNullOrEmpty,
        InfParser_CatalogFileEntryNotFound,
        InfParser_ClassGuidEntryNotFound,
        InfParser_ArgumentIsNull,
        InfParser_DeviceClassEntryNotFound,
        InfParser_TargetOsVersionNotRecognized,
        InfDocument_InvalidAccess,
        InfDocument_InfNotExist,
        EmbeddedResourceExtractor_UnableToGetEntryAssembly,
        EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed,
        CimHelper_CreatingCimSessionFailed,
        CimHelper_EnumerationFailed,

        /// <summary>
        /// The key is read from the field through ResourceKeyAttribute, which may only target
        /// fields and is not inherited.
        /// </summary>
        [ResourceKey("ERROR_INVOKING_RESTART_FAILED")]
        CimHelper_RestartFailed,

        SecureDirectory_CreatingTempDirFailed,
        SecureDirectory_CreatingSecureDirFailed,
        SecureFile_CreatingSecureFileFailed,
        DriverInjector_CreatingDismSessionFailed,
        DriverInjector_DriverInjectionFailed,

        [ResourceKey("ERROR_RAID_SWITCH_FAILED")]
        Setup_RaidSwitchFailed,

        [ResourceKey("ERROR_PLATFORM_NOT_SUPPORTED")]
        Setup_PlatformNotSupported,
        Setup_InstallationFailed,

        [ResourceKey("ERROR_DOWNGRADE_NOT_ALLOWED")]
        Setup_DowngradeNotAllowed,

        [ResourceKey("ERROR_OS_NOT_SUPPORTED")]
        Setup_OsNotSupported,
        Setup_DriverNotExtracted,
        Setup_InfDocumentNotLoaded,
        Setup_PlatformSupportNotEvaluated,
        Setup_Eula_Not_Accepted,
        UefiManager_UnableToGetRstConfig,
        UefiManager_UnableToSetRstConfig,
        UefiManager_WindowsBootManagerNotFound,
        UefiManager_SetPrivilegeFailed,

        [ResourceKey("ERROR_BIOS_NOT_SUPPORTED")]
        RaidSwitch_BiosNotSupported,
        RaidSwitch_SettingWindowsBootManagerFirstFailed,
        RaidSwitch_AhciControllerNotFound,
        RaidSwitch_FailedToSetSafeBootMode,
        DependencyCreation_SetupProcedureNotFound,
        SystemApi_UnexpectedErrorCodeReturned,
        SystemApi_UnexpectedEnumValue,
        SetupProcedure_UnexpectedSetupMode,
        SetupProcedure_BaseDriverNotSelected,

        /// <summary>
        /// The string is stored as WarningAttribute.ResourceKey, so HasUserMessage is true here;
        /// GetFilteredWarningsDataTemplates is documented to return templates only for warnings
        /// with user-friendly messages.
        /// </summary>
        [Warning("DriverInjectionFailedDataTemplate")]
        SetupProcedure_DriverInjectionFailed,

        /// <summary>
        /// The parameterless Warning leaves ResourceKey null, so HasUserMessage is false for this
        /// code, as for LegacySoftwareUninstallFailed.
        /// </summary>
        [Warning]
        SetupProcedure_SystemBatteryRegistrySettingFailed,

        [Warning("HsaInstallationFailedDataTemplate")]
        SetupProcedure_HsaInstallationFailed,

        [Warning]
        SetupProcedure_LegacySoftwareUninstallFailed
    }
}
