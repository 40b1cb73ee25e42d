/*
 * Holds one Plug and Play device's identifiers, display name and optional installed driver, as
 * HardwareChecker builds it.
 */
using System.Collections.Generic;
using Interfaces.Core.Hardware;
using SetupRST.Tools;

namespace Core.Hardware
{
    public class Device : IDevice
    {
        public IEnumerable<string> CompatibleIds { get; set; }

        public string DeviceId { get; set; }

        public IEnumerable<string> HardwareIds { get; set; }

        public string Name { get; set; }

        public IDriver Driver { get; set; }

        public bool HasDriver => Driver.IsNotNull();

        /// <summary>
        /// With no driver, the text ends in "Driver: " with nothing after it.
        /// </summary>
        public override string ToString() => $"{Name}: {DeviceId} Driver: {(HasDriver ? Driver.ToString() : string.Empty)}";
    }
}
