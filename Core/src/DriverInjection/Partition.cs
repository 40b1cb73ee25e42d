namespace Core.DriverInjection
{
    using System;
    using Core.Cim;
    using Interfaces.Core.Cim;
    using Interfaces.Logging;
    using Microsoft.Management.Infrastructure;
    using SetupRST.Tools;

    /// <summary>
    /// Windows partition.
    /// </summary>
    public sealed class Partition : IDisposable
    {
        private readonly ICimHelper _cimHelper;
        private readonly CimInstance _instance;
        private readonly ILogger _logger;
        private bool driveLetterToRemove = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="Partition"/> class.
        /// </summary>
        /// <param name="instance">CIM partition instance.</param>
        /// <param name="cimHelper">Instance of CimHelper.</param>
        /// <param name="logger">Instance of logger.</param>
        public Partition(CimInstance instance, ICimHelper cimHelper, ILogger logger)
        {
            _instance = instance;
            _cimHelper = cimHelper;
            _logger = logger;

            _instance.ThrowOnNull();
            _cimHelper.ThrowOnNull();
            _logger.ThrowOnNull();

            // driveLetterToRemove is set when the helper had to assign a letter, so Dispose knows
            // to remove it.
            DriveLetter = _cimHelper.GetPartitionLetter(_instance, out driveLetterToRemove);

            // The GptType is lowercased because the converter matches lowercase GUID strings.
            var guid = _instance.CimInstanceProperties.GetPropertyValueAs<string>("GptType").ToLower();
            PartitionType = PartitionTypeConverter.FromTypeGuid(guid);

            _logger.Info($"Partition drive letter: {DriveLetter} (to remove:{driveLetterToRemove})");
        }

        /// <summary>
        /// Gets drive letter.
        /// </summary>
        public char DriveLetter { get; }

        /// <summary>
        /// Gets disk id.
        /// </summary>
        public string DiskId => _instance.CimInstanceProperties.GetPropertyValueAs<string>("DiskId");

        /// <summary>
        /// Gets partition type.
        /// </summary>
        public PartitionType PartitionType { get; }

        /// <summary>
        /// Removes drive letter for this partiton if there was not any previous to operation.
        /// </summary>
        public void Dispose()
        {
            // A letter is removed only if this instance added it, and a letter of 0 means none was
            // assigned.
            if (driveLetterToRemove && (DriveLetter != 0))
            {
                var success = _cimHelper.RemoveDriveLetter(_instance, DriveLetter);
                if (success)
                {
                    _logger.Info($"Driver letter: {DriveLetter} removed");
                }
                else
                {
                    _logger.Warn($"Removing driver letter: {DriveLetter} failed");
                }

                // A recovery partition is marked again as having no default drive letter, so the
                // system does not reassign one later. This runs even if the letter removal fails.
                if (PartitionType == PartitionType.WindowsRecovery)
                {
                    _cimHelper.SetPartitionsNoDefaultDriveLetter(_instance, newValue: true);
                }
            }
        }
    }
}
