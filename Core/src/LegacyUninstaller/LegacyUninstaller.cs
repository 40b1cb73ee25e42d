/*
 * Removes a previous installation in five steps: MSI packages related to the given upgrade code,
 * packages related to a second fixed upgrade code, a package cache folder under Program Files
 * (x86), the Programs and Features uninstall key under HKEY_LOCAL_MACHINE, and a key under
 * SOFTWARE\Intel. CleanAll awaits them in that order, and each step can also be called on its own.
 * Each step logs and skips when there is nothing to remove. An exception from one step propagates,
 * and the later steps in CleanAll then do not run. IsInstalled reports only whether the uninstall
 * key exists.
 */
namespace Core.LegacyUninstaller
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Interfaces.Core.LegacyUninstaller;
    using Interfaces.Core.SystemApi;
    using Interfaces.Logging;
    using Microsoft.Win32;
    using SetupRST.Tools;

    public class LegacyUninstaller : ILegacyUninstaller
    {
        /// <summary>
        /// Upgrade code searched by UninstallPinningMsi, independent of the upgrade code passed to
        /// the constructor.
        /// </summary>
        private const string _pinningMsiUpgradeCode = "{04329e40-6e2a-4975-9110-1397bc214737}";

        /// <summary>
        /// This and the next four constants are global atom names set for the duration of the main
        /// package uninstall and deleted afterwards; the last one is itself a GUID string used as
        /// an atom name.
        /// </summary>
        private const string ATOM_INSTALLING_VERSION_WITH_OPTANE = "ATOM_INSTALLING_VERSION_WITH_OPTANE";

        private const string ATOM_INSTALLING_VERSION_WITH_CPU_ATTACHED_STORAGE =
            "ATOM_INSTALLING_VERSION_WITH_CPU_ATTACHED_STORAGE";

        private const string ATOM_INSTALLING_VERSION_WITH_SATA_PORT_6_OR_7_IN_USE =
            "ATOM_INSTALLING_VERSION_WITH_SATA_PORT_6_OR_7_IN_USE";

        private const string ATOM_INSTALLING_VERSION_WITH_HYBRID_RAID_SCC_SWITCH =
            "ATOM_INSTALLING_VERSION_WITH_HYBRID_RAID_SCC_SWITCH";

        private const string ATOM_VERSION_WITH_128GB_BLOCK_CACHE =
            "{84C0797C-1823-424E-ACF8-75E05B964E3C}";

        /// <summary>
        /// Path relative to HKEY_LOCAL_MACHINE, built once in the constructor from the package code
        /// and shared by IsArpEntryPresent and RemoveArpEntry.
        /// </summary>
        private readonly string _arpEntryRegKey;

        private readonly IMsiApi _msiApi;

        private readonly IGlobalAtomApi _atomApi;

        private readonly ILogger _logger;

        public LegacyUninstaller(
            ILogger logger,
            IMsiApi msiApi,
            IGlobalAtomApi atomApi,
            string upgradeCode,
            string rstPackageCode,
            string regKey)
        {
            _logger = logger;
            _msiApi = msiApi;
            _atomApi = atomApi;

            this.UpgradeCode = upgradeCode;
            this.RstPackageCode = rstPackageCode;
            this.SoftwareRegistryKey = regKey;
            _arpEntryRegKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" +
                              this.RstPackageCode;
        }

        public string UpgradeCode { get; }

        public string RstPackageCode { get; }

        public string SoftwareRegistryKey { get; }

        public bool IsInstalled
        {
            get { return this.IsArpEntryPresent(); }
        }

        /// <summary>
        /// Order follows the awaits; a failure in an earlier step leaves the later ones undone.
        /// </summary>
        public async Task CleanAll()
        {
            _logger.Info("Cleaning legacy installation with upgrade code: " + this.UpgradeCode);
            await this.UninstallMainMsi();
            await this.UninstallPinningMsi();
            await this.RemovePackageCache();
            await this.RemoveArpEntry();
            await this.RemoveSoftwareRegistries();
        }

        public async Task UninstallMainMsi()
        {
            _logger.Info("Looking for installed RST MSI packages.");
            var productCodes = await _msiApi.FindRelatedPackages(this.UpgradeCode);
            if (productCodes.Count == 0)
            {
                _logger.Info("No packages found. Skipping.");
                return;
            }

            _logger.Info(string.Format("Found {0} packages", productCodes.Count));
            // Atoms are set only after at least one package is found, and before any uninstall
            // starts.
            try
            {
                _atomApi.SetAtom(ATOM_INSTALLING_VERSION_WITH_OPTANE);
                _atomApi.SetAtom(ATOM_INSTALLING_VERSION_WITH_CPU_ATTACHED_STORAGE);
                _atomApi.SetAtom(ATOM_INSTALLING_VERSION_WITH_SATA_PORT_6_OR_7_IN_USE);
                _atomApi.SetAtom(ATOM_INSTALLING_VERSION_WITH_HYBRID_RAID_SCC_SWITCH);
                _atomApi.SetAtom(ATOM_VERSION_WITH_128GB_BLOCK_CACHE);

                // Packages are removed one at a time, each awaited before the next, in the order
                // FindRelatedPackages returned them.
                foreach (var package in productCodes)
                {
                    _logger.Info("Uninstalling package: " + package.Name + " with product code " + package.ProductCode);
                    await _msiApi.UninstallPackage(package);
                }
            }
            finally
            {
                // Runs even when an uninstall or a SetAtom call throws, deleting all five names.
                _atomApi.DeleteAtom(ATOM_INSTALLING_VERSION_WITH_OPTANE);
                _atomApi.DeleteAtom(ATOM_INSTALLING_VERSION_WITH_CPU_ATTACHED_STORAGE);
                _atomApi.DeleteAtom(ATOM_INSTALLING_VERSION_WITH_SATA_PORT_6_OR_7_IN_USE);
                _atomApi.DeleteAtom(ATOM_INSTALLING_VERSION_WITH_HYBRID_RAID_SCC_SWITCH);
                _atomApi.DeleteAtom(ATOM_VERSION_WITH_128GB_BLOCK_CACHE);
            }
        }

        public async Task UninstallPinningMsi()
        {
            _logger.Info("Looking for installed Pinning MSI packages.");
            var productCodes = await _msiApi.FindRelatedPackages(_pinningMsiUpgradeCode);
            if (productCodes.Count == 0)
            {
                _logger.Info("No packages found. Skipping.");
                return;
            }

            _logger.Info(string.Format("Found {0} packages", productCodes.Count));
            foreach (var package in productCodes)
            {
                _logger.Info("Uninstalling package: " + package.Name + " with product code " + package.ProductCode);
                await _msiApi.UninstallPackage(package);
            }
        }

        public async Task RemovePackageCache()
        {
            _logger.Info("Deleting legacy package cache under ID " + this.RstPackageCode);
            var programFilesx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            // Cache folder named after RstPackageCode under Intel\Package Cache in the 32-bit
            // Program Files folder.
            var cachePath = Path.Combine(programFilesx86, @"Intel\Package Cache", this.RstPackageCode);
            await Task.Run(
                () =>
                 {
                     if (Directory.Exists(cachePath))
                     {
                         // Recursive delete; an IO or access error is thrown from the task and
                         // surfaces at the await.
                         Directory.Delete(cachePath, true);
                     }
                     else
                     {
                         _logger.Info("Package cache does not exist. Skipping.");
                     }
                 });
        }

        public async Task RemoveArpEntry()
        {
            _logger.Info("Removing Programs and Features entry for ID " + this.RstPackageCode + ".");
            await Task.Run(
                () =>
                 {
                     if (this.IsArpEntryPresent())
                     {
                         // throwOnMissingSubKey is false, so a key removed between the check and
                         // this call does not throw; lacking write access to HKEY_LOCAL_MACHINE
                         // does.
                         Registry.LocalMachine.DeleteSubKeyTree(_arpEntryRegKey, false);
                     }
                     else
                     {
                         _logger.Info("Programs and Features registry key not found. Skipping.");
                     }
                 });
        }

        public async Task RemoveSoftwareRegistries()
        {
            _logger.Info("Cleaning software registries at key " + this.SoftwareRegistryKey);
            var subKeyName = "SOFTWARE\\Intel\\" + this.SoftwareRegistryKey;
            await Task.Run(
                () =>
                 {
                     // Opened read-only just to test existence, and closed before the tree is
                     // deleted.
                     var subKey = Registry.LocalMachine.OpenSubKey(subKeyName, false);
                     if (subKey.IsNotNull())
                     {
                         subKey.Close();
                         Registry.LocalMachine.DeleteSubKeyTree(subKeyName, false);
                     }
                     else
                     {
                         _logger.Info("Software registries not found. Skipping.");
                     }
                 });
        }

        /// <summary>
        /// Opens the key read-only and closes it at once; a null result means the key is absent.
        /// </summary>
        private bool IsArpEntryPresent()
        {
            var arpKey = Registry.LocalMachine.OpenSubKey(_arpEntryRegKey, false);
            if (arpKey.IsNotNull())
            {
                arpKey.Close();
                return true;
            }

            return false;
        }
    }
}
