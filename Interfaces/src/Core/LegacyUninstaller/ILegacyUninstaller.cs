/*
 * Declares asynchronous steps for removing an installed product: uninstalling its main and pinning
 * MSI packages and deleting its ARP entry, package cache and software registry keys, plus a
 * CleanAll step.
 */
using System.Threading.Tasks;

namespace Interfaces.Core.LegacyUninstaller
{
    public interface ILegacyUninstaller
    {
        string RstPackageCode   { get; }
        string SoftwareRegistryKey { get; }
        string UpgradeCode          { get; }
        bool   IsInstalled          { get; }


        Task CleanAll();

        Task RemoveArpEntry();

        Task RemovePackageCache();

        Task RemoveSoftwareRegistries();

        Task UninstallMainMsi();

        Task UninstallPinningMsi();
    }
}
