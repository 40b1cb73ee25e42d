/*
 * Declares an MSI wrapper that sets a log path, finds packages related by upgrade code, and
 * uninstalls or installs packages asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Interfaces.Core.SystemApi
{
    public interface IMsiApi
    {
        void SetLogPath(string logFilePath);

        Task<List<MsiPackage>> FindRelatedPackages(string upgradeCode);

        Task UninstallPackage(MsiPackage package);

        Task InstallPackage(string packagePath);
    }
}
