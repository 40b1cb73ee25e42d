/*
 * Enumerates Plug and Play devices through CIM, joins each with its signed driver record, and
 * answers questions about the resulting device list. The first call to GetDevices or
 * GetDevicesAsync builds the list and stores it in _devices, and later calls of either form return
 * that stored list, so hardware changes after the first call are not seen. Matching by ID and
 * detecting the SATA controller mode read from this cache, while GetRaidControllers works on a
 * list the caller passes in. Most queries come in synchronous and async forms with the same logic.
 */
using Core.Cim;
using Interfaces.Core.Cim;
using Interfaces.Core.Hardware;
using Interfaces.Logging;
using Microsoft.Management.Infrastructure;
using SetupRST.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Core.Hardware
{
    public class HardwareChecker : IHardwareChecker
    {
        /// <summary>
        /// Unanchored and case-sensitive: it matches any ID containing VEN_8086 followed later by
        /// CC_0104, so PCI\VEN_8086&amp;CC_0104 matches while PCI\VEN_8086&amp;CC_0106 does not.
        /// </summary>
        const string RaidControllerIdPattern = @"VEN_8086.*CC_0104";
        private ICimHelper _cimHelper;
        private ILogger _logger;
        /// <summary>
        /// Null until the first enumeration; once set it is reused and never refreshed. Even an
        /// empty list is cached, because it is not null.
        /// </summary>
        private IEnumerable<IDevice> _devices;

        public HardwareChecker(ILogger logger, ICimHelper cimHelper)
        {
            _cimHelper = cimHelper;
            _logger = logger;
        }

        #region Implementation of IHardwareChecker

        public async Task<IEnumerable<IDevice>> GetDevicesAsync()
        {
            // A list cached by either the synchronous or the async path is returned without
            // querying CIM again.
            if (_devices.IsNotNull())
            {
                _logger.Info("Devices has been enumerated, using cached objects.");
                return _devices;
            }
            _logger.Info($"Enumerating Win32_PnPEntity:");
            // The counts use ?. and ?? 0 so a null result from the helper logs as zero; the mapper
            // then returns an empty list for null entities.
            var entities = await _cimHelper.EnumeratePnPEntityAsync();
            _logger.Info($"Found {entities?.Count() ?? 0} entities");

            _logger.Info($"Enumerating Win32_PnPSignedDrivers:");
            var drivers = await _cimHelper.EnumeratePnPSignedDriversAsync();
            _logger.Info($"Found {drivers?.Count() ?? 0} drivers");

            // Mapping runs on a worker thread; for each entity it scans the whole driver list.
            _devices = await Task.Run(() => MapCimInstancesToDevices(entities, drivers));

            return _devices;
        }

        public IEnumerable<IDevice> GetDevices()
        {
            if (_devices.IsNotNull())
            {
                _logger.Info("Devices has been enumerated, using cached objects.");
                return _devices;
            }
            _logger.Info($"Enumerating Win32_PnPEntity:");
            var entities = _cimHelper.EnumeratePnPEntity();
            _logger.Info($"Found {entities?.Count() ?? 0} entities");

            _logger.Info($"Enumerating Win32_PnPSignedDrivers:");
            var drivers = _cimHelper.EnumeratePnPSignedDrivers();
            _logger.Info($"Found {drivers?.Count() ?? 0} drivers");

            _devices = MapCimInstancesToDevices(entities, drivers);
            return _devices;
        }

        public async Task<IEnumerable<IDevice>> GetMatchedDevicesAsync(IEnumerable<string> deviceIds)
        {
            var matched = new List<IDevice>();
            // Null or empty input returns an empty list at once, without enumerating devices.
            if (deviceIds == null || !deviceIds.Any())
            {
                return matched;
            }

            var allDevices = await GetDevicesAsync();
            await Task.Run(() =>
            {
                foreach (var device in allDevices)
                {
                    // A device matches when any hardware ID or compatible ID equals one of the
                    // requested IDs exactly, with case-sensitive string equality; a null ID list
                    // counts as no match because the result is compared against true.
                    if (device.HardwareIds?.Intersect(deviceIds)?.Any() != true
                        && device.CompatibleIds?.Intersect(deviceIds)?.Any() != true)
                    {
                        continue;
                    }
                    matched.Add(device);
                }
            });

            return matched;
        }

        public IEnumerable<IDevice> GetMatchedDevices(IEnumerable<string> deviceIds)
        {
            var matched = new List<IDevice>();
            if (deviceIds == null || !deviceIds.Any())
            {
                return matched;
            }

            var allDevices = GetDevices();
            foreach (var device in allDevices)
            {
                // Same rule as the async version: an exact match on a hardware or compatible ID,
                // with null lists treated as no match.
                if (device.HardwareIds?.Intersect(deviceIds)?.Any() != true
                    && device.CompatibleIds?.Intersect(deviceIds)?.Any() != true)
                {
                    continue;
                }
                matched.Add(device);
            }

            return matched;
        }

        public async Task<SataControllerMode> GetSataControllerModeAsync()
        {
            var devices = await GetDevicesAsync();
            // Returns Raid as soon as one hardware ID of any device matches
            // RaidControllerIdPattern; compatible IDs are not checked. Ahci is returned when none
            // match, including for an empty device list.
            return await Task.Run(() =>
            {
                foreach (var device in devices)
                {
                    if (device.HardwareIds?.IsNotNull() == true)
                    {
                        foreach (var deviceId in device.HardwareIds)
                        {
                            if (Regex.Match(deviceId, RaidControllerIdPattern).Success)
                                return SataControllerMode.Raid;
                        }
                    }
                }
                return SataControllerMode.Ahci;
            });
        }

        public SataControllerMode GetSataControllerMode()
        {
            var devices = GetDevices();
            foreach (var device in devices)
            {
                if (device.HardwareIds?.IsNotNull() == true)
                {
                    foreach (var deviceId in device.HardwareIds)
                    {
                        if (Regex.Match(deviceId, RaidControllerIdPattern).Success)
                            return SataControllerMode.Raid;
                    }
                }
            }
            return SataControllerMode.Ahci;
        }

        /// <summary>
        /// A device whose several hardware IDs match the pattern is added once.
        /// </summary>
        public IEnumerable<IDevice> GetRaidControllers(IEnumerable<IDevice> devices)
        {
            // Works on the given list, not the cache.
            IList<IDevice> raidControllers = new List<IDevice>();
            foreach (var device in devices)
            {
                if (device.HardwareIds?.IsNotNull() == true)
                {
                    foreach (var deviceId in device.HardwareIds)
                    {
                        if (Regex.Match(deviceId, RaidControllerIdPattern).Success)
                        {
                            raidControllers.Add(device);
                            break;
                        }
                    }
                }
            }
            return raidControllers;
        }

        #endregion

        #region Private Methods

        private IEnumerable<IDevice> MapCimInstancesToDevices(IEnumerable<CimInstance> entities, IEnumerable<CimInstance> drivers)
        {
            List<IDevice> result = new List<IDevice>();
            // A null or empty entity list yields an empty result, which the caller then caches.
            if (entities == null || !entities.Any())
            {
                return result;
            }

            foreach (var instance in entities)
            {
                var hardwareIds = instance.CimInstanceProperties.GetPropertyValueAs<string[]>(DevicePropertyNames.HardwareId);
                var compatibleIds = instance.CimInstanceProperties.GetPropertyValueAs<string[]>(DevicePropertyNames.CompatibleIds);

                var deviceId = instance.CimInstanceProperties.GetPropertyValueAs<string>(DevicePropertyNames.DeviceId);
                // Entities with neither hardware nor compatible IDs are skipped, since no ID
                // lookup could match them; only the HTREE\ROOT\0 entry is skipped without a
                // warning.
                if (!hardwareIds.IsNotNull() && !compatibleIds.IsNotNull())
                {
                    //Dont spam log file about HTREE\ROOT\0 instance - we are dont care about it
                    if (!deviceId.ToUpper().Equals(@"HTREE\ROOT\0"))
                        _logger.Warn("Unable to map CimInstance to Device object: {value1}. HardwareID and CompatibleID are empty", instance);
                    continue;
                }

                var name = instance.CimInstanceProperties.GetPropertyValueAs<string>(DevicePropertyNames.Name);
                // Join on DeviceId: SingleOrDefault yields null when no driver record has this ID
                // and throws InvalidOperationException when more than one does.
                var driverInstance = drivers.SingleOrDefault(d => d.CimInstanceProperties.GetPropertyValueAs<string>(DevicePropertyNames.DeviceId) == deviceId);
                var driverVersionString = driverInstance?.CimInstanceProperties.GetPropertyValueAs<string>(DevicePropertyNames.DriverVersion);
                var driverProviderName = driverInstance?.CimInstanceProperties.GetPropertyValueAs<string>(DevicePropertyNames.DriverProviderName);

                IDriver driver = null;
                if (driverInstance.IsNotNull())
                {
                    // An unparsable version string is logged and replaced by new Version(), which
                    // is 0.0; for example "10.0.1" parses, while "abc" becomes 0.0.
                    var success = Version.TryParse(driverVersionString, out Version driverVersion);
                    if (!success)
                    {
                        _logger.Warn($"Unable to parse {name} version: {driverVersionString}");
                    }
                    // A null provider name becomes empty so that Driver.IsIntel can call ToLower
                    // on it.
                    driver = new Driver
                    {
                        Version = success ? driverVersion : new Version(),
                        DriverProviderName = driverProviderName.IsNull() ? string.Empty : driverProviderName
                    };
                }

                // A device with no matching driver record keeps Driver null, so its HasDriver is
                // false.
                var device = new Device
                {
                    HardwareIds = hardwareIds,
                    Name = name,
                    DeviceId = deviceId,
                    CompatibleIds = compatibleIds,
                    Driver = driver
                };

                result.Add(device);
            }

            return result;
        }

        #endregion
    }
}
