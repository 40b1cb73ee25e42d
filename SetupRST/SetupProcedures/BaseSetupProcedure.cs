/*
 * Runs the default install in a fixed order. It checks the EULA, unpacks the bundles into a
 * temporary directory, loads the INFs from them and detects the platform. Then it picks one base
 * INF, preferring VMD, then AHCI, then RAID. A downgrade must be allowed by the guard before
 * anything is installed. A SetupException ends the run as a failed result carrying that one code,
 * while recovery-image injection and HSA failures only add warnings to a successful result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core;
using Core.Platform;
using Interfaces.Core;
using Interfaces.Core.Config;
using Interfaces.Core.Driver;
using Interfaces.Core.DowngradeGuard;
using Interfaces.Core.DriverInjection;
using Interfaces.Core.Inf;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.Tools;

namespace SetupRST.SetupProcedures
{
    /// <summary>
    /// Default install: the base driver that the platform supports, its recovery-image injection, the downgrade guard
    /// and the HSA component and extension.
    /// </summary>
    public class BaseSetupProcedure : IBaseSetupProcedure
    {
        private readonly ILogger _logger;
        private readonly IConfig _config;
        /// <summary>
        /// Called once per run; the directory is disposed when the run leaves the using block.
        /// </summary>
        private readonly Func<ISecureDirectory> _tempDirectoryFactory;
        private readonly IDriverRepository _driverRepository;
        private readonly IInfRepository _infRepository;
        private readonly PlatformConfiguration _platformConfiguration;
        private readonly IDowngradeGuard _downgradeGuard;
        private readonly IDriverInstaller _driverInstaller;
        /// <summary>
        /// Invoked only when the base driver is installed, creating a new injector for that call.
        /// </summary>
        private readonly Func<IDriverInjector> _driverInjectorFactory;
        private readonly IRebootPendingApi _rebootPendingApi;

        public BaseSetupProcedure(
            ILogger logger,
            IConfig config,
            Func<ISecureDirectory> tempDirectoryFactory,
            IDriverRepository driverRepository,
            IInfRepository infRepository,
            PlatformConfiguration platformConfiguration,
            IDowngradeGuard downgradeGuard,
            IDriverInstaller driverInstaller,
            Func<IDriverInjector> driverInjectorFactory,
            IRebootPendingApi rebootPendingApi)
        {
            _logger = logger;
            _config = config;
            _tempDirectoryFactory = tempDirectoryFactory;
            _driverRepository = driverRepository;
            _infRepository = infRepository;
            _platformConfiguration = platformConfiguration;
            _downgradeGuard = downgradeGuard;
            _driverInstaller = driverInstaller;
            _driverInjectorFactory = driverInjectorFactory;
            _rebootPendingApi = rebootPendingApi;
            // Fields are assigned before the checks, but any null argument still throws
            // ArgumentNullException named after the parameter, before any method can run.
            _logger.ThrowOnNull(nameof(logger));
            _config.ThrowOnNull(nameof(config));
            _tempDirectoryFactory.ThrowOnNull(nameof(tempDirectoryFactory));
            _driverRepository.ThrowOnNull(nameof(driverRepository));
            _infRepository.ThrowOnNull(nameof(infRepository));
            _platformConfiguration.ThrowOnNull(nameof(platformConfiguration));
            _downgradeGuard.ThrowOnNull(nameof(downgradeGuard));
            _driverInstaller.ThrowOnNull(nameof(driverInstaller));
            _driverInjectorFactory.ThrowOnNull(nameof(driverInjectorFactory));
            _rebootPendingApi.ThrowOnNull(nameof(rebootPendingApi));
        }

        /// <inheritdoc/>
        public bool WillInstallHsa { get; set; }

        /// <inheritdoc/>
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            try
            {
                // Checked before anything is unpacked, so a refusal leaves no files behind.
                if (!_config.EulaAccepted)
                {
                    throw new SetupException(InternalErrorCode.Setup_Eula_Not_Accepted, "The EULA was not accepted (/acceptEULA).");
                }

                var warnings = new List<InternalErrorCode>();
                var needReboot = false;
                using (var tempDirectory = _tempDirectoryFactory())
                {
                    // The INF repository is filled from the bundles just unpacked, and only after
                    // that is the platform detected.
                    _driverRepository.LoadBundles(tempDirectory);
                    _infRepository.Load(_driverRepository);
                    _platformConfiguration.DetectPlatformConfiguration();
                    _logger.Info($"Platform: VMD supported {_platformConfiguration.IsVmdSupported}, AHCI supported {_platformConfiguration.IsAhciSupported}, " +
                        $"RAID supported {_platformConfiguration.IsRaidSupported}, version change {_platformConfiguration.VersionChange}");
                    if (!_platformConfiguration.IsPlatformSupported)
                    {
                        throw new SetupException(InternalErrorCode.Setup_PlatformNotSupported, "No driver of the package supports this platform.");
                    }

                    // Example: a platform supporting both VMD and AHCI gets the VMD INF, and the
                    // RAID INF is chosen only when neither VMD nor AHCI is supported.
                    var baseInf = _platformConfiguration.IsVmdSupported ? _infRepository.VmdInfDocument
                        : _platformConfiguration.IsAhciSupported ? _infRepository.AhciInfDocument
                        : _infRepository.RaidInfDocument;
                    var downgrade = _platformConfiguration.VersionChange == VersionChange.Downgrade;
                    // The guard is consulted only for a downgrade; upgrades and other version
                    // changes skip it.
                    if (downgrade && !await _downgradeGuard.IsAllowedAsync(baseInf.DriverVersion))
                    {
                        throw new SetupException(InternalErrorCode.Setup_DowngradeNotAllowed, $"Downgrade to {baseInf.DriverVersion} is not allowed.");
                    }

                    if (!_config.NoDriver)
                    {
                        _logger.Info($"Installing base driver {baseInf.Name} {baseInf.DriverVersion}");
                        // The |= keeps a reboot request from any earlier install, so a single true
                        // makes the whole result ask for a reboot.
                        needReboot |= await _driverInstaller.InstallDriverAsync(baseInf, downgrade);
                        try
                        {
                            // Only the base INF's path is injected, and progress is handed on for
                            // the injection to report.
                            await _driverInjectorFactory().InjectDriverToRecoveryPartitionsAsync(new[] { baseInf.Path }, progress);
                        }
                        catch (Exception e)
                        {
                            // Any exception type from injection, not only SetupException, becomes
                            // a warning and the run continues.
                            _logger.Warn(e, "Injecting the driver into the recovery images failed.");
                            warnings.Add(InternalErrorCode.SetupProcedure_DriverInjectionFailed);
                        }

                        // Runs after the injection attempt, whether or not the injection failed.
                        await _downgradeGuard.InstallAsync();
                    }

                    if (WillInstallHsa)
                    {
                        // Only SetupException is caught here, and other exceptions leave RunSetup.
                        // If the component install throws, the extension install is skipped.
                        try
                        {
                            needReboot |= await _driverInstaller.InstallDriverAsync(_infRepository.HsaComponentInfDocument, false);
                            needReboot |= await _driverInstaller.InstallDriverAsync(_infRepository.HsaExtensionInfDocument, false);
                        }
                        catch (SetupException e)
                        {
                            _logger.Warn(e, "Installing the HSA component failed.");
                            warnings.Add(InternalErrorCode.SetupProcedure_HsaInstallationFailed);
                        }
                    }
                }

                // Set after the temporary directory is disposed, and only when some install asked
                // for a reboot; a false never clears an existing pending flag.
                if (needReboot)
                {
                    _rebootPendingApi.IsRebootPending = true;
                }

                // A successful result still carries the collected warning codes in Errors.
                return new SetupResult(true, needReboot, warnings);
            }
            catch (SetupException e)
            {
                _logger.Error(e, "Setup failed.");
                // A failed run reports NeedReboot false and only the failing code; warnings
                // collected before the exception are not returned.
                return new SetupResult(false, false, new[] { e.InternalErrorCode });
            }
        }
    }
}
