using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Management.Infrastructure;

namespace Interfaces.Core.Cim
{
    /// <summary>
    /// Wraps CIM queries and methods on devices, drivers and partitions.
    /// </summary>
    public interface ICimHelper
    {
        /// <summary>
        /// Enumerates CimInstances of Plug and Play entity class
        /// </summary>
        IEnumerable<CimInstance> EnumeratePnPEntity();

        /// <summary>
        /// Enumerates CimInstances of Plug and Play entity class asynchronously
        /// </summary>
        Task<IEnumerable<CimInstance>> EnumeratePnPEntityAsync();

        /// <summary>
        /// Enumerates all available CimInstances of class Win32_PnPSignedDriver
        /// </summary>
        IEnumerable<CimInstance> EnumeratePnPSignedDrivers();

        /// <summary>
        /// Enumerates all available CimInstances of class Win32_PnPSignedDriver asynchronously
        /// </summary>
        Task<IEnumerable<CimInstance>> EnumeratePnPSignedDriversAsync();

        /// <summary>
        /// Enumerates all recovery partitions asynchronously
        /// </summary>
        Task<IEnumerable<CimInstance>> EnumerateRecoveryPartitionsAsync();

        /// <summary>
        /// Try to assign first missing letter to given partition
        /// </summary>
        bool AssignDriveLetter(CimInstance partition);

        /// <summary>
        /// Get partition drive letter
        /// </summary>
        char GetPartitionLetter(CimInstance partition, out bool driveLetterToRemove);

        /// <summary>
        /// Removes drive letter from give partition
        /// </summary>
        bool RemoveDriveLetter(CimInstance partition, char driveLetter);

        /// <summary>
        /// Sets "no default drive letter" property of the given partition
        /// </summary>
        /// <param name="partition">partition to change</param>
        /// <param name="newValue">new value of "no default drive letter" flag</param>
        /// <returns>false if CIM class method invocation failed or partition is null, true in other case</returns>
        bool SetPartitionsNoDefaultDriveLetter(CimInstance partition, bool newValue);

        /// <summary>
        /// Returns nothing, so failures can only show up as exceptions.
        /// </summary>
        void RestartSystem();
    }
}
