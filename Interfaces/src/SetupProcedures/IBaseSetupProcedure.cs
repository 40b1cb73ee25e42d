using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Inf;

namespace Interfaces.SetupProcedures
{
    public interface IBaseSetupProcedure : ISetupProcedure
    {
        /// <summary>
        /// Set before RunSetup; when false the HSA parts are skipped.
        /// </summary>
        bool WillInstallHsa { get; set; }
    }

    public interface IBaseSetupProcedureMethods
    {
        /// <summary>
        /// Tries to install driver specified by <see cref="IInfDocument"/> asynchronously
        /// </summary>
        /// <param name="infDocument"><see cref="IInfDocument"/> instance</param>
        /// <param name="progress">Provides idea of Task progress</param>
        /// <param name="forceOnDevice">if set to <c>true</c> force packege to install on device.</param>
        Task<ISetupResult> TryInstallDriver(IInfDocument infDocument, IProgress<int> progress, bool forceOnDevice);

        /// <summary>
        /// Installs driver specified by <see cref="IInfDocument"/> asynchronously
        /// </summary>
        /// <param name="infDocument"><see cref="IInfDocument"/> instance</param>
        /// <param name="progress">Provides idea of Task progress</param>
        /// <param name="forceOnDevice">if set to <c>true</c> force packege to install on device.</param>
        Task<bool> InstallDriver(IInfDocument infDocument, IProgress<int> progress, bool forceOnDevice);

        /// <summary>
        /// Tries to set "Is System On Battery?" registry property
        /// </summary>
        /// <param name="infDocument">Inf documents of driver to install</param>
        Task<ISetupResult> TrySetSystemOnBatteryRegistry(IInfDocument infDocument);

        /// <summary>
        /// Sets "Is System On Battery?" registry property
        /// </summary>
        /// <param name="infDocument">Inf documents of driver to install</param>
        Task SetSystemOnBatteryRegistry(IInfDocument infDocument);

        /// <summary>
        /// Tries to inject drivers to recovery partitions using paths to source of drivers
        /// </summary>
        /// <param name="driversPaths">Paths to source of drivers</param>
        /// <param name="injectionProgress">Process of injection of drivers</param>
        Task<ISetupResult> TryInjectDrivers(IEnumerable<string> driversPaths, IProgress<int> injectionProgress);

        /// <summary>
        /// Tries to install HSA driver component
        /// </summary>
        /// <param name="hsaComponentInfDoc">HSA component document</param>
        /// <param name="progress">Installation progress</param>
        Task<ISetupResult> TryInstallHsaComponent(IInfDocument hsaComponentInfDoc, IProgress<int> progress);

        /// <summary>
        /// Tries to install HSA driver extension
        /// </summary>
        /// <param name="hsaExtensionInfDoc">HSA extension document</param>
        /// <param name="progress">Installation progress</param>
        Task<ISetupResult> TryInstallHsaExtension(IInfDocument hsaExtensionInfDoc, IProgress<int> progress);

        /// <summary>
        /// Sets installed version registry
        /// </summary>
        Task SetInstalledVersionRegistry();
    }
}
