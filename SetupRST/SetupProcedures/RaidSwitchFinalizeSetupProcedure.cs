/*
 * Completes a RAID switch on the run after the safe-mode boot. On a worker thread it removes the
 * scheduled safe-mode installer, restores normal boot, and removes the scheduled setup and the
 * switch request. It then disposes the safe-mode temporary directory. Only after that is
 * SafeModeReturnCode turned into the result: the three success codes succeed, and every other code
 * becomes Setup_RaidSwitchFailed.
 */
using System;
using System.Threading.Tasks;
using Core;
using Interfaces.Core;
using Interfaces.Core.RaidSwitch;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.Tools;

namespace SetupRST.SetupProcedures
{
    /// <summary>
    /// First run after the safe-mode boot: removes what the RAID switch scheduled and reports the safe-mode installer's
    /// result.
    /// </summary>
    public class RaidSwitchFinalizeSetupProcedure : IRaidSwitchFinalizeSetupProcedure
    {
        private readonly ILogger _logger;
        private readonly IRaidSwitch _raidSwitch;

        public RaidSwitchFinalizeSetupProcedure(ILogger logger, IRaidSwitch raidSwitch)
        {
            _logger = logger;
            _raidSwitch = raidSwitch;
            _logger.ThrowOnNull(nameof(logger));
            _raidSwitch.ThrowOnNull(nameof(raidSwitch));
        }

        /// <inheritdoc/>
        public WindowsError SafeModeReturnCode { get; set; }

        /// <inheritdoc/>
        public ISecureDirectory SafeModeTmpDirectory { get; set; }

        /// <inheritdoc/>
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            try
            {
                await Task.Run(() =>
                {
                    _raidSwitch.CleanUpScheduledSafeModeInstaller();
                    _raidSwitch.SetBootMode(BootMode.Normal);
                    _raidSwitch.CleanUpScheduledSetup();
                    _raidSwitch.CleanUpSwitchToRaidRequest();
                    // With no directory given, nothing is disposed.
                    SafeModeTmpDirectory?.Dispose();
                });

                _logger.Info($"Safe-mode installer returned {SafeModeReturnCode}");
                // Clean-up has already run at this point, so normal boot is restored even when the
                // installer failed.
                switch (SafeModeReturnCode)
                {
                    case WindowsError.SUCCESS:
                    case WindowsError.SUCCESS_REBOOT_REQUIRED:
                    case WindowsError.SUCCESS_REBOOT_INITIATED:
                        // Example: SUCCESS_REBOOT_INITIATED succeeds with NeedReboot false,
                        // because only SUCCESS_REBOOT_REQUIRED asks for a reboot.
                        return new SetupResult(true, SafeModeReturnCode == WindowsError.SUCCESS_REBOOT_REQUIRED, new InternalErrorCode[0]);
                    default:
                        // Thrown so the catch below logs it and builds the failed result.
                        throw new SetupException(InternalErrorCode.Setup_RaidSwitchFailed, $"The safe-mode installer failed with {SafeModeReturnCode}.");
                }
            }
            catch (SetupException e)
            {
                _logger.Error(e, "RAID switch failed.");
                return new SetupResult(false, false, new[] { e.InternalErrorCode });
            }
        }
    }
}
