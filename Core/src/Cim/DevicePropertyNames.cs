namespace Core.Cim
{
    /// <summary>
    /// Property names of the Win32_PnPEntity and Win32_PnPSignedDriver CIM classes.
    /// </summary>
    public static class DevicePropertyNames
    {
        public const string HardwareId = "HardwareID";
        public const string CompatibleIds = "CompatibleID";
        public const string DeviceId = "DeviceID";
        public const string Name = "Name";
        public const string DriverVersion = "DriverVersion";
        public const string DriverProviderName = "DriverProviderName";
    }
}
