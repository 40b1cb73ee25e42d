/*
 * Represents a parsed INF driver package: device IDs, driver version and date, class, optional
 * extension GUID, files, catalog and target OS. The properties are read-only here, so InitDocument
 * is the only member that supplies them; IsLoaded is reported separately.
 */
using System;
using System.Collections.Generic;

namespace Interfaces.Core.Inf
{
    public interface IInfDocument
    {
        string Name { get; }

        bool IsLoaded { get; }

        IEnumerable<string> DeviceIds { get; }

        Version DriverVersion { get; }

        DateTime DriverDate { get; }

        string ClassName { get; }

        Guid? ExtensionId { get; }

        string Path { get; }

        IEnumerable<string> DriverFiles { get; }

        string CatFile { get; }

        IInfTargetOsVersion TargetOsVersion { get; }

        void InitDocument(IEnumerable<string> deviceIds, Version driverVersion, DateTime driverDate, string className,
            Guid? extensionId, string path, IEnumerable<string> driverFiles, string catFile, IInfTargetOsVersion targetOsVersion);
    }
}
