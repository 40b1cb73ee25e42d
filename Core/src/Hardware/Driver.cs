/*
 * Holds a driver's version and provider name; IsIntel checks, ignoring case, whether the provider
 * name contains "intel".
 */
using System;
using Interfaces.Core.Hardware;

namespace Core.Hardware
{
    public class Driver : IDriver
    {
        public Version Version { get; set; }

        public string DriverProviderName { get; set; }

        public bool IsIntel => DriverProviderName.ToLower().Contains("intel");

        public override string ToString() => $"{DriverProviderName} {Version}";
    }
}
