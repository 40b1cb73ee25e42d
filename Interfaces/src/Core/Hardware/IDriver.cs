/*
 * Describes a driver's version and provider name; IsIntel is read-only.
 */
using System;

namespace Interfaces.Core.Hardware
{
    public interface IDriver
    {
        Version Version { get; set; }
        string DriverProviderName { get; set; }
        bool IsIntel { get; }
    }
}
