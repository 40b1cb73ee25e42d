using System.Collections.Generic;
using System.Threading.Tasks;

namespace Interfaces.Core.Hardware
{
    public interface IHardwareChecker
    {
        /// <summary>
        /// Obtains a collection of devices connected to the PC asynchronously
        /// </summary>
        Task<IEnumerable<IDevice>> GetDevicesAsync();

        /// <summary>
        /// Gets the matched devices asynchronously
        /// </summary>
        Task<IEnumerable<IDevice>> GetMatchedDevicesAsync(IEnumerable<string> deviceIds);

        /// <summary>
        /// Gets the matched devices
        /// </summary>
        IEnumerable<IDevice> GetMatchedDevices(IEnumerable<string> deviceIds);

        SataControllerMode GetSataControllerMode();

        IEnumerable<IDevice> GetRaidControllers(IEnumerable<IDevice> devices);
    }
}
