namespace Core.DriverInjection
{
    /// <summary>
    /// Classifies partitions. Other covers every type not listed.
    /// </summary>
    public enum PartitionType
    {
        WindowsRecovery,
        BasicData,
        EfiSystem,
        MicrosoftReserved,
        Other
    }
}
