using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Interfaces.Core;
using Interfaces.Core.RaidSwitch;
using Interfaces.Core.SystemApi;
using Interfaces.Core.Uefi;
using Interfaces.Logging;
using Microsoft.Win32;
using SetupRST.Tools;

namespace Core.RaidSwitch
{
    /// <summary>
    /// Implements logic for RAID switch probing based on UEFI variable and services. 
    /// </summary>
    public class RaidSwitch : IRaidSwitch
    {
        private readonly ILogger _logger;
        private readonly IUefiManager _uefiManager;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// The firmware queries run only once, on first access, and their results are then cached
        /// for the lifetime of this object.
        /// </summary>
        private Lazy<bool> _isUefiBasedSystem;
        private Lazy<bool> _isRstConfigVariablePresent;
        private Lazy<bool> _isWindowsManagerAtFirstBoot;

        public RaidSwitch(ILogger logger, IUefiManager uefiManager, IFileSystem fileSystem)
        {
            _logger = logger;
            _uefiManager = uefiManager;

            _isRstConfigVariablePresent = new Lazy<bool>(_uefiManager.CheckIfRstConfigVariablePresent);
            _isUefiBasedSystem = new Lazy<bool>(_uefiManager.CheckIfUefiBasedSystem);
            _isWindowsManagerAtFirstBoot = new Lazy<bool>(_uefiManager.IsWindowsManagerAtBoot0);

            _fileSystem = fileSystem;
        }

        /// <summary>
        /// This is an utility that reports if the system has UEFI firmware and thus has RstConfig UEFI variable.
        /// </summary>
        public bool IsUefiBasedSystem => _isUefiBasedSystem.Value;

        /// <summary>
        /// This is an utility that reports if the RstConfig UEFI variable has compatible structure.
        /// </summary>
        public bool IsRstConfigVariablePresent => _isRstConfigVariablePresent.Value;

        /// <summary>
        /// This is an auxiliary function that checks if the Windows bootloader is currently the first one in the boot order.
        /// </summary>
        public bool IsWindowsManagerAtFirstBoot => _isWindowsManagerAtFirstBoot.Value;

        /// <summary>
        /// Check and set the mode switch request in RstConfig variable in UEFI
        /// </summary>
        public void SwitchModeToRaid()
        {
            _logger.Info("Setting RstConfig variable: ModeSwitch=true, RemapEnable=false");

            // Requesting a switch without firmware support is an error, whereas the cleanup below
            // silently returns in the same case.
            if(!IsUefiBasedSystem || !IsRstConfigVariablePresent)
                throw new SetupException(InternalErrorCode.RaidSwitch_BiosNotSupported, "Could not find RAID switch UEFI variable. Consider feature as unupported by BIOS.");

            // The variable is read, changed and written back whole, so the other fields in
            // RstConfig keep their values.
            var rstConfig = _uefiManager.RstConfig;
            rstConfig.ModeSwitch = true;
            rstConfig.RemapEnable = false;
            _uefiManager.RstConfig = rstConfig;
        }

        /// <summary>
        /// Clear the request for mode switch in RstConfig UEFI variable.
        /// </summary>
        public void CleanUpSwitchToRaidRequest()
        {
            _logger.Info("Cleaning RstConfig variable: ModeSwitch=false, RemapEnable=false");

            if (!IsUefiBasedSystem || !IsRstConfigVariablePresent)
                return;

            var rstConfig = _uefiManager.RstConfig;
            rstConfig.ModeSwitch = false;
            rstConfig.RemapEnable = false;
            _uefiManager.RstConfig = rstConfig;
        }

        /// <summary>
        /// Sets the boot mode to normal or safe based on the RaidModeBoot.
        /// </summary>
        public void SetBootMode(BootMode mode)
        {
            _logger.Info(string.Format("Setting boot mode to: {0}", mode));
            var bcdeditPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"bcdedit.exe");
            using var process = new Process();
            process.StartInfo.FileName = bcdeditPath;
            // Safe mode is turned on with "safeboot minimal" and turned off by deleting the
            // safeboot value.
            process.StartInfo.Arguments = mode == BootMode.Safe ? "/set safeboot minimal" : "/deletevalue safeboot";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
            process.WaitForExit();

            _logger.Info(String.Format("Setting safe boot mode return code: {0}", process.ExitCode));

            // Failing to enter safe mode is fatal; failing to leave it is only logged, so cleanup
            // can still continue.
            if (process.ExitCode != 0)
            {
                if(mode == BootMode.Safe)
                    throw new SetupException(InternalErrorCode.RaidSwitch_FailedToSetSafeBootMode, "Setting safe boot mode returned error.");

                _logger.Warn(String.Format("Set boot mode to normal returned non zero result code: {0}", process.ExitCode));
            }
        }

        /// <summary>
        /// Registers safeModeInstaller in winlogon's shell key to run on safeboot.
        /// </summary>
        public void SetUpSafeModeInstaller(string safeModeDataPath, string setupPath)
        {
            _logger.Info("Adding safe mode installer to default shell registry.");
            var launcherPath = Path.Combine(safeModeDataPath, "SmoiLauncher.exe");
            using var winlogonKey = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true);

            // A missing Shell value reads as empty, and then the launcher becomes the only shell
            // entry.
            var shell = winlogonKey.GetValue("Shell", "").ToString();
            var command = "\"" + launcherPath + "\" \"" + setupPath + "\"";
            if (!string.IsNullOrEmpty(shell))
                command = shell + ", " + command; //other shell values are also supported

            winlogonKey.SetValue("Shell", command);
        }

        /// <summary>
        /// Removes safeModeInstaller from winlogon's shell key after it's done.
        /// </summary>
        public void CleanUpScheduledSafeModeInstaller()
        {
            _logger.Info("Removing safe mode installer from default shell registry.");
            using var winlogonKey = Registry.LocalMachine.OpenSubKey(
                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", true);
            var shell = winlogonKey.GetValue("Shell", "").ToString();

            // Entries are matched by the "smoi" substring, case-insensitively, to cover the
            // launcher's file name.
            if (!shell.ToLower().Contains("smoi"))
                return;

            // Splitting on commas keeps any spaces left over from ", " on the remaining entries.
            var shellValues = shell.Split(',');
            var winlogonValues = shellValues.Where(s => !s.ToLower().Contains("smoi"));
            var newShell = string.Join(",", winlogonValues);
            winlogonKey.SetValue("Shell", newShell);
        }

        /// <summary>
        /// Removes automatic startup file that starts Setup RST with driver install switch.
        /// </summary>
        public void CleanUpScheduledSetup()
        {
            _logger.Info("Removing RST installer from startup after RAID switch.");
            var startUpFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Microsoft\Windows\Start Menu\Programs\Startup\SetupRST_ModeSwitch.lnk");

            if (_fileSystem.File.Exists(startUpFilePath))
                _fileSystem.File.Delete(startUpFilePath);
        }

        public bool SetWindowsBootManagerAtBoot0()
        {
            return _uefiManager.SetWindowsBootManagerAtBoot0();
        }
    }
}
