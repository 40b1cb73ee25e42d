/*
 * Installs a driver from a path; returns an int status and reports reboot need.
 */
namespace Interfaces.Core.SystemApi
{
    public interface INativeDriverInstaller
    {
        int InstallDriver(string path, bool forceOnDevice, out bool needReboot);
    }
}
