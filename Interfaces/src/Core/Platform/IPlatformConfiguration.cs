/*
 * Reports detected VMD support, overall platform support and the VersionChange, alongside a
 * detection call and a per-INF device support check.
 */
using Interfaces.Core.Inf;
using Interfaces.SetupProcedures;

namespace Interfaces.Core.Platform
{
    public interface IPlatformConfiguration
    {
        bool IsVmdSupported { get; }

        bool IsPlatformSupported { get; }

        VersionChange VersionChange { get; }

        void DetectPlatformConfiguration();

        bool CheckDeviceSupport(IInfDocument infDocument);
    }
}
