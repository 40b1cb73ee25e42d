/*
 * Models a detected device by its hardware and compatible IDs, name and driver; HasDriver is
 * read-only while Driver is settable.
 */
using System.Collections.Generic;

namespace Interfaces.Core.Hardware
{
    public interface IDevice
    {
        IEnumerable<string> CompatibleIds { get; set; }
        string DeviceId { get; set; }
        IEnumerable<string> HardwareIds { get; set; }
        string Name { get; set; }
        IDriver Driver { get; set; }
        bool HasDriver { get; }
    }
}
