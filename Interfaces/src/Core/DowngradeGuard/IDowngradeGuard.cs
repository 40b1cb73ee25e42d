/*
 * Checks whether downgrading from an installed Version is allowed and runs an Install step, each
 * sync or async; DowngradeRequiredFeatures is a flags enum with only None.
 */
namespace Interfaces.Core.DowngradeGuard
{
    using Interfaces.SetupProcedures;
    using System;
    using System.Threading.Tasks;

    [Flags]
    public enum DowngradeRequiredFeatures
    {
        None = 0
    }

    public interface IDowngradeGuard
    {
        void Install();

        Task InstallAsync();

        bool IsAllowed(Version installedVersion);

        Task<bool> IsAllowedAsync(Version installedVersion);
    }
}
