using System.Linq;
using Interfaces.Core;
using Interfaces.Core.Hardware;
using Interfaces.Core.Inf;
using Interfaces.Core.Platform;
using Interfaces.Core.RaidSwitch;
using Interfaces.SetupProcedures;
using SetupRST.Tools;

namespace Core.Platform
{
    public class PlatformConfiguration : IPlatformConfiguration
    {
        private readonly IInfRepository _infRepository;
        private readonly IInfChecker _infChecker;
        private readonly IHardwareChecker _hardwareChecker;
        private readonly IRaidSwitch _raidSwitch;

        private bool? _isVMDSupported;
        private bool? _isRAIDSupported;
        private bool? _isAHCISupported;
        private bool? _isSataControllerInRAID;
        private VersionChange? _baseDriverVersionChange;
        private bool? _isRklSAhciMode;

        public PlatformConfiguration(IRaidSwitch raidSwitch, IInfRepository infRepository, IInfChecker infChecker, IHardwareChecker hardwareChecker)
        {
            _infRepository = infRepository;
            _infChecker = infChecker;
            _hardwareChecker = hardwareChecker;
            _raidSwitch = raidSwitch;
            _infRepository.ThrowOnNull(nameof(_infRepository));
            _infChecker.ThrowOnNull(nameof(_infChecker));
            _hardwareChecker.ThrowOnNull(nameof(_hardwareChecker));
            _raidSwitch.ThrowOnNull(nameof(_raidSwitch));
        }

        /// <summary>
        /// The flag properties throw until DetectPlatformConfiguration has run, rather than
        /// reporting false.
        /// </summary>
        public bool IsVmdSupported
        {
            get
            {
                if(_isVMDSupported.IsNull())
                    throw new SetupException(InternalErrorCode.Setup_PlatformSupportNotEvaluated, "VMD support not evaluated");

                return _isVMDSupported == true;
            }
        }

        public bool IsAhciSupported
        {
            get
            {
                if(_isAHCISupported.IsNull())
                    throw new SetupException(InternalErrorCode.Setup_PlatformSupportNotEvaluated, "AHCI support not evaluated");

                return _isAHCISupported == true;
            }
        }

        public bool IsRaidSupported
        {
            get
            {
                if(_isRAIDSupported.IsNull())
                    throw new SetupException(InternalErrorCode.Setup_PlatformSupportNotEvaluated, "RAID support not evaluated");

                return _isRAIDSupported == true;
            }
        }
        public bool IsRaidSwitchAvailable
        {
            get
            {
                if (_isRklSAhciMode.IsNull())
                    throw new SetupException(InternalErrorCode.Setup_PlatformSupportNotEvaluated, "RKL-S platform detection not performed");

                // Rocket Lake-S in AHCI mode rules out the switch even when the firmware exposes
                // RstConfig.
                return (_isRklSAhciMode == false) && _raidSwitch.IsUefiBasedSystem && _raidSwitch.IsRstConfigVariablePresent;
            }
        }

        /// <summary>
        /// A RAID driver counts as supported only when the controller already shows up as an Intel
        /// RAID class device.
        /// </summary>
        public bool IsPlatformSupported => 
            IsVmdSupported || 
            IsAhciSupported || (IsRaidSupported && IsIntelRaidClassDevicePresent);

        public bool IsIntelRaidClassDevicePresent
        {
            get
            {
                if (_isSataControllerInRAID.IsNull())
                    throw new SetupException(InternalErrorCode.Setup_PlatformSupportNotEvaluated, "Sata Controller state not evaluated");

                return _isSataControllerInRAID == true;
            }
        }

        public VersionChange VersionChange
        {
            get
            {
                if (_baseDriverVersionChange.IsNull())
                    throw new SetupException(InternalErrorCode.Setup_PlatformSupportNotEvaluated, "Version change not evaluated");

                return _baseDriverVersionChange.Value;
            }
        }

        /// <summary>
        /// This method examines platform configuration (like: is VMD supported, INFs).
        /// </summary>
        public void DetectPlatformConfiguration()
        {
            // Order matters: the version change and SATA mode checks read the support flags, which
            // throw unless they are set first.
            SetVMDSupportFlag();
            SetRAIDSupportFlag();
            SetAHCISupportFlag();
            SetIsSataControllerInRAIDFlag();
            SetVersionChange();
            SetIsRocketLakeSAhciMode();
        }

        /// <summary>
        /// This methods sets version change parameter, evaluating version change could be done only when we know about better driver version. 
        /// </summary>
        private void SetVersionChange()
        {
            IDevice baseDevice = null;
            _baseDriverVersionChange = VersionChange.Clean;

            // When several modes are supported, VMD takes priority over AHCI, and AHCI over RAID.
            if (IsVmdSupported)
            {
                baseDevice = _hardwareChecker.GetMatchedDevices(_infRepository.VmdInfDocument.DeviceIds).FirstOrDefault();
                _baseDriverVersionChange = CompareDeviceAndInfVersions(_infRepository.VmdInfDocument, baseDevice);
            }
            else if (IsAhciSupported)
            {
                baseDevice = _hardwareChecker.GetMatchedDevices(_infRepository.AhciInfDocument.DeviceIds).FirstOrDefault();
                _baseDriverVersionChange = CompareDeviceAndInfVersions(_infRepository.AhciInfDocument, baseDevice);
            }
            else if (IsRaidSupported)
            {
                var controllers = _hardwareChecker.GetMatchedDevices(_infRepository.RaidInfDocument.DeviceIds);
                baseDevice = _hardwareChecker.GetRaidControllers(controllers).FirstOrDefault();
                _baseDriverVersionChange = CompareDeviceAndInfVersions(_infRepository.RaidInfDocument, baseDevice);
            }
        }
        
        /// <summary>
        /// This method examines if VMD is supported (INF driver is present).
        /// </summary>
        private void SetVMDSupportFlag()
        {
            // Each flag is evaluated only once; repeated detection keeps the earlier result.
            if (_isVMDSupported.IsNull())
                _isVMDSupported = CheckDeviceSupport(_infRepository.VmdInfDocument);
        }
        
        /// <summary>
        /// This method examines if RAID is supported (INF driver is present).
        /// </summary>
        private void SetRAIDSupportFlag()
        {
            if (_isRAIDSupported.IsNull())
                _isRAIDSupported = CheckDeviceSupport(_infRepository.RaidInfDocument);
        }

        /// <summary>
        /// This method examines if AHCI is supported (INF driver is present).
        /// </summary>
        private void SetAHCISupportFlag()
        {
            if (_isAHCISupported.IsNull())
                _isAHCISupported = CheckDeviceSupport(_infRepository.AhciInfDocument);
        }

        /// <summary>
        /// This method determines if INF driver could be installed on platform.
        /// </summary>
        /// <param name="infDocument"> IInfDocument that driver could be installed with. </param>
        /// <returns> True if any device is supported, otherwise false.</returns>
        public bool CheckDeviceSupport(IInfDocument infDocument)
        {
            return _infChecker.CanBeInstalled(infDocument);
        }

        /// <summary>
        /// This method determines current Sata Controller setting by looking at the Device instance ID from Windows Device Manager.
        /// </summary>
        private void SetIsSataControllerInRAIDFlag()
        {
            if (IsVmdSupported)
            {
                _isSataControllerInRAID = false;
            }
            else
            {
                _isSataControllerInRAID = _hardwareChecker.GetSataControllerMode() == SataControllerMode.Raid;
            }
        }
        
        /// <summary>
        /// This method compares device driver and driver packaged with SetupRST.
        /// </summary>
        /// <param name="infDocument"> IInfDocument that driver could be installed with.</param>
        /// <param name="device"> IDevice controller. </param>
        private VersionChange CompareDeviceAndInfVersions(IInfDocument infDocument, IDevice device)
        {
            // Versions are compared only for Intel drivers; for example, a package at 18.0 against
            // an installed 17.9 gives Upgrade.
            if (device.IsNotNull() && device.HasDriver && device.Driver.IsIntel)
            {
                if (infDocument.DriverVersion < device.Driver.Version)
                {
                    return VersionChange.Downgrade;
                }

                if (infDocument.DriverVersion > device.Driver.Version)
                {
                    return VersionChange.Upgrade;
                }

                return VersionChange.Reinstall;
            }

            // A device without an Intel driver is treated as Reinstall, so the packaged driver
            // replaces whatever driver is there.
            if (device.IsNotNull())
            {
                return VersionChange.Reinstall; // Unknown storage device, installed standard driver
            }

            return VersionChange.Clean; // No driver detected
        }

        private void SetIsRocketLakeSAhciMode()
        {
            var rklDevices = _hardwareChecker.GetMatchedDevices(new string[] { @"PCI\VEN_8086&DEV_43D2&CC_0106" }); // Rocket Lake SATA AHCI
            _isRklSAhciMode = rklDevices.Any();
        }
    }
}
