/*
 * Prepares a switch to RAID that completes after a restart into safe mode. RunSetup checks the
 * EULA and unpacks the bundles into a directory that outlives the run. It then loads INFs, detects
 * the platform and requires the firmware switch. Next it extracts the two safe-mode executables
 * there, calls ScheduleSwitch and finally restarts. A failure before scheduling completes disposes
 * the directory, and ScheduleSwitch undoes its own settings when it fails. Only SetupException is
 * turned into a failed result.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Core;
using Core.EmbeddedResources;
using Core.Platform;
using Interfaces.Core;
using Interfaces.Core.Config;
using Interfaces.Core.Driver;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.Inf;
using Interfaces.Core.RaidSwitch;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.Tools;

namespace SetupRST.SetupProcedures
{
    /// <summary>
    /// Switches the disk controller to RAID: schedules the safe-mode installer, asks the firmware for the switch,
    /// sets the safe boot and restarts. The run after the restart is <see cref="RaidSwitchFinalizeSetupProcedure"/>.
    /// </summary>
    public class RaidSwitchSetupProcedure : IRaidSwitchSetupProcedure
    {
        private readonly ILogger _logger;
        private readonly IConfig _config;
        private readonly Func<ISecureDirectory> _tempDirectoryFactory;
        private readonly IDriverRepository _driverRepository;
        private readonly IInfRepository _infRepository;
        private readonly PlatformConfiguration _platformConfiguration;
        private readonly IRaidSwitch _raidSwitch;
        private readonly IEmbeddedResourceExtractor _resourceExtractor;
        private readonly ISystemRestartApi _systemRestartApi;

        public RaidSwitchSetupProcedure(
            ILogger logger,
            IConfig config,
            Func<ISecureDirectory> tempDirectoryFactory,
            IDriverRepository driverRepository,
            IInfRepository infRepository,
            PlatformConfiguration platformConfiguration,
            IRaidSwitch raidSwitch,
            IEmbeddedResourceExtractor resourceExtractor,
            ISystemRestartApi systemRestartApi)
        {
            _logger = logger;
            _config = config;
            _tempDirectoryFactory = tempDirectoryFactory;
            _driverRepository = driverRepository;
            _infRepository = infRepository;
            _platformConfiguration = platformConfiguration;
            _raidSwitch = raidSwitch;
            _resourceExtractor = resourceExtractor;
            _systemRestartApi = systemRestartApi;
            _logger.ThrowOnNull(nameof(logger));
            _config.ThrowOnNull(nameof(config));
            _tempDirectoryFactory.ThrowOnNull(nameof(tempDirectoryFactory));
            _driverRepository.ThrowOnNull(nameof(driverRepository));
            _infRepository.ThrowOnNull(nameof(infRepository));
            _platformConfiguration.ThrowOnNull(nameof(platformConfiguration));
            _raidSwitch.ThrowOnNull(nameof(raidSwitch));
            _resourceExtractor.ThrowOnNull(nameof(resourceExtractor));
            _systemRestartApi.ThrowOnNull(nameof(systemRestartApi));
        }

        /// <inheritdoc/>
        public bool WillInstallHsa { get; set; }

        /// <inheritdoc/>
        public bool WillInstallPinning { get; set; }

        /// <inheritdoc/>
        public string NativeLauncherPath { get; set; }

        /// <inheritdoc/>
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            try
            {
                // Checked before the directory is created, so a refusal leaves nothing on disk.
                if (!_config.EulaAccepted)
                {
                    throw new SetupException(InternalErrorCode.Setup_Eula_Not_Accepted, "The EULA was not accepted (/acceptEULA).");
                }

                // The folder is kept: the safe-mode installer runs from it after the restart.
                var safeModeDirectory = _tempDirectoryFactory();
                // Any exception in this block disposes the directory and is rethrown unchanged; a
                // SetupException is then caught by the outer handler, and any other exception
                // leaves RunSetup.
                try
                {
                    _driverRepository.LoadBundles(safeModeDirectory);
                    _infRepository.Load(_driverRepository);
                    _platformConfiguration.DetectPlatformConfiguration();
                    if (!_platformConfiguration.IsRaidSwitchAvailable)
                    {
                        throw new SetupException(InternalErrorCode.RaidSwitch_BiosNotSupported, "The firmware offers no RAID switch.");
                    }

                    // Both executables are written to the directory's SecurePath, which is the
                    // same path passed to ScheduleSwitch as the safe-mode data path.
                    await _resourceExtractor.ExtractToFileAsync(EmbeddedResource.Smoi, Path.Combine(safeModeDirectory.SecurePath, "Smoi.exe"));
                    await _resourceExtractor.ExtractToFileAsync(EmbeddedResource.SmoiLauncher, Path.Combine(safeModeDirectory.SecurePath, "SmoiLauncher.exe"));
                    ScheduleSwitch(safeModeDirectory.SecurePath);
                }
                catch (Exception)
                {
                    safeModeDirectory.Dispose();
                    throw;
                }

                // This sits outside the inner try, so a failed restart neither disposes the
                // directory nor undoes the scheduled switch.
                if (!_systemRestartApi.RestartSystem())
                {
                    throw new SetupException(InternalErrorCode.CimHelper_RestartFailed, "Restarting the system failed.");
                }

                // NeedReboot is true because the switch only completes after the restart.
                return new SetupResult(true, true, new InternalErrorCode[0]);
            }
            catch (SetupException e)
            {
                _logger.Error(e, "RAID switch failed.");
                return new SetupResult(false, false, new[] { e.InternalErrorCode });
            }
        }

        /// <summary>
        /// A failure undoes what was set and is thrown on.
        /// </summary>
        private void ScheduleSwitch(string safeModeDataPath)
        {
            // Steps run in order: schedule the installer, make Windows Boot Manager first if
            // needed, request the firmware switch, and set safe boot last.
            try
            {
                _raidSwitch.SetUpSafeModeInstaller(safeModeDataPath, NativeLauncherPath);
                // The boot order is written only when Windows Boot Manager is not already first. A
                // false from the setter becomes a SetupException, which also triggers the
                // rollback.
                if (!_raidSwitch.IsWindowsManagerAtFirstBoot && !_raidSwitch.SetWindowsBootManagerAtBoot0())
                {
                    throw new SetupException(InternalErrorCode.RaidSwitch_SettingWindowsBootManagerFirstFailed, "Windows Boot Manager could not be set first in the boot order.");
                }

                _raidSwitch.SwitchModeToRaid();
                _raidSwitch.SetBootMode(BootMode.Safe);
            }
            catch (Exception)
            {
                // The rollback calls every clean-up no matter how far the steps got, then rethrows
                // the original exception.
                _raidSwitch.CleanUpScheduledSafeModeInstaller();
                _raidSwitch.CleanUpSwitchToRaidRequest();
                _raidSwitch.SetBootMode(BootMode.Normal);
                throw;
            }
        }
    }
}
