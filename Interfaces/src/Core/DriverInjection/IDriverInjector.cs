using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Interfaces.Core.DriverInjection
{
    public interface IDriverInjector
    {
        /// <summary>
        /// Injects drivers to all recovery partitions
        /// </summary>
        /// <param name="driversPaths">Paths to drivers source</param>
        /// <param name="progress">Progress of installing drivers</param>
        Task InjectDriverToRecoveryPartitionsAsync(IEnumerable<string> driversPaths, IProgress<int> progress);
    }
}
