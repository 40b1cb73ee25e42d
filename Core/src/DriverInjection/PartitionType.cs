namespace Core.DriverInjection
{
    using System;

    /// <summary>
    /// Gpt partition types.
    /// </summary>
    public enum PartitionType
    {
        /// <summary>
        /// Microsoft Windows recovery partition.
        /// </summary>
        WindowsRecovery,

        /// <summary>
        /// Other partition type.
        /// </summary>
        Other,

        /// <summary>
        /// Microsoft Basic data partition type.
        /// </summary>
        BasicData,

        /// <summary>
        /// Microsoft Reserved partition type.
        /// </summary>
        MicrosoftReserved,

        /// <summary>
        /// Microsoft EFI partition.
        /// </summary>
        EfiSystem,
    }

    /// <summary>
    /// Converts guid to partition type.
    /// </summary>
    public class PartitionTypeConverter
    {
        /// <summary>
        /// Maps partition guid to partition type.
        /// </summary>
        /// <param name="guid">Guid partition type.</param>
        /// <returns>PartitionType.</returns>
        public static PartitionType FromTypeGuid(string guid)
        {
            // The GUID must include its braces; any unknown or differently formatted value maps to
            // Other.
            switch (guid.ToLower())
            {
                case "{de94bba4-06d1-4d40-a16a-bfd50179d6ac}":
                    return PartitionType.WindowsRecovery;

                case "{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}":
                    return PartitionType.BasicData;

                case "{c12a7328-f81f-11d2-ba4b-00a0c93ec93b}":
                    return PartitionType.EfiSystem;

                case "{e3c9e316-0b5c-4db8-817d-f92df00215ae}":
                    return PartitionType.MicrosoftReserved;

                default:
                    return PartitionType.Other;
            }
        }
    }
}
