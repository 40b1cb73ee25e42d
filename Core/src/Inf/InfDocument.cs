/*
 * Holds the facts read from one INF file: device IDs, driver version and date, class name,
 * optional extension ID, file path, driver and catalog file paths, and target OS version. An
 * instance is created with a name only and filled by a single InitDocument call, which the parser
 * makes after parsing succeeds. Until then every backing field is null, and property reads go
 * through GetValue, which throws InfDocumentException with InfDocument_InvalidAccess. ExtensionId
 * is the one property that returns its field directly.
 */
namespace Core.Inf
{
    using System;
    using System.Collections.Generic;
    using Interfaces.Core;
    using Interfaces.Core.Inf;
    using SetupRST.Tools;

    public class InfDocument : IInfDocument
    {
        private IEnumerable<string> _deviceIds;

        private Version _driverVersion;

        /// <summary>
        /// Nullable so an unset date can be told apart from a set one; DriverDate's getter unwraps
        /// it with Value only after GetValue has rejected null.
        /// </summary>
        private DateTime? _driverDate;

        private string _className;

        private Guid? _extensionId;

        private string _path;

        private IEnumerable<string> _driverFiles;

        private string _catFile;

        private IInfTargetOsVersion _targetOsVersion;

        public InfDocument(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Assigns every field in one step and can be called again to replace them; a null argument
        /// leaves the matching property throwing on read.
        /// </summary>
        public void InitDocument(
            IEnumerable<string> deviceIds,
            Version driverVersion,
            DateTime driverDate,
            string className,
            Guid? extensionId,
            string path,
            IEnumerable<string> driverFiles,
            string catFile,
            IInfTargetOsVersion targetOsVersion)
        {
            _deviceIds = deviceIds;
            _driverVersion = driverVersion;
            _driverDate = driverDate;
            _className = className;
            _extensionId = extensionId;
            _path = path;
            _driverFiles = driverFiles;
            _catFile = catFile;
            _targetOsVersion = targetOsVersion;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Only the device ID list is tested, so a document initialised with other null values
        /// still reports loaded.
        /// </summary>
        public bool IsLoaded
        {
            get { return _deviceIds.IsNotNull(); }
        }

        public IEnumerable<string> DeviceIds
        {
            get { return this.GetValue(ref _deviceIds); }

            private set { this.SetValue(ref _deviceIds, value); }
        }

        public Version DriverVersion
        {
            get { return this.GetValue(ref _driverVersion); }

            private set { this.SetValue(ref _driverVersion, value); }
        }

        public DateTime DriverDate
        {
            get { return this.GetValue(ref _driverDate).Value; }

            private set { this.SetValue(ref _driverDate, value); }
        }

        public string ClassName
        {
            get { return this.GetValue(ref _className); }

            private set { this.SetValue(ref _className, value); }
        }

        public Guid? ExtensionId
        {
            // Read without GetValue, so null means either not loaded or no ExtensionId entry, and
            // this getter never throws.
            get { return _extensionId; }

            private set { this.SetValue(ref _extensionId, value); }
        }

        public string Path
        {
            get { return this.GetValue(ref _path); }

            private set { this.SetValue(ref _path, value); }
        }

        public IEnumerable<string> DriverFiles
        {
            get { return this.GetValue(ref _driverFiles); }

            private set { this.SetValue(ref _driverFiles, value); }
        }

        public string CatFile
        {
            get { return this.GetValue(ref _catFile); }

            private set { this.SetValue(ref _catFile, value); }
        }

        public IInfTargetOsVersion TargetOsVersion
        {
            get { return this.GetValue(ref _targetOsVersion); }

            private set { this.SetValue(ref _targetOsVersion, value); }
        }

        private T GetValue<T>(ref T value)
        {
            if (value.IsNull())
            {
                throw new InfDocumentException(InternalErrorCode.InfDocument_InvalidAccess, "Content not loaded");
            }
            
            return value;
        }

        private void SetValue<T>(ref T dst, T source)
        {
            dst = source;
        }
    }
}
