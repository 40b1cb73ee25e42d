/*
 * Installs a driver from an inf document on a worker thread and turns the native status code into
 * either a reboot flag or an exception. InstallDriverAsync hands the work to Task.Run, and
 * InstallDriver calls the native installer with the inf's path, treating an already-existing
 * driver as success.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Core.Inf;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using SetupRST.Tools;

namespace Core.Driver
{
    public class DriverInstaller : IDriverInstaller
    {
        private readonly ILogger _logger;
        private readonly INativeDriverInstaller _nativeDriverInstaller;

        public DriverInstaller(ILogger logger, INativeDriverInstaller nativeDriverInstaller)
        {
            _logger = logger;
            _nativeDriverInstaller = nativeDriverInstaller;
            _logger.ThrowOnNull(nameof(_logger));
            _nativeDriverInstaller.ThrowOnNull(nameof(_nativeDriverInstaller));
        }

        public async Task<bool> InstallDriverAsync(IInfDocument infDocument, bool forceOnDevice)
        {
            // Task.Run keeps the blocking native install off the caller's thread; a
            // DriverInstallerException thrown inside surfaces when the task is awaited.
            return await Task.Run(() => InstallDriver(infDocument, forceOnDevice));
        }

        private bool InstallDriver(IInfDocument infDocument, bool forceOnDevice)
        {
            // The native result is cast to WindowsError, and rebootIsRequired comes back through
            // the out parameter to be returned as is.
            WindowsError status = (WindowsError)_nativeDriverInstaller.InstallDriver(infDocument.Path, forceOnDevice, out bool rebootIsRequired);
            if (status != WindowsError.SUCCESS)
            {
                _logger.Warn(string.Format("Native Install Driver failed. ErrorCode: 0x{0:X}. Inf: {1}", status, infDocument.Name));
                // An identical driver already present is logged and tolerated, so the method still
                // returns the reboot flag; any other non-success code throws.
                if (status == WindowsError.ALREADY_EXISTS)
                {
                    _logger.Warn("Same driver is already installed. Ignoring installation return code.");
                }
                else
                {
                    throw new DriverInstallerException(InternalErrorCode.DriverInstaller_DriverInstallFailed,
                        string.Format("Driver installation failed (0x{0:X}).", status));
                }
            }
            return rebootIsRequired;
        }
    }

    /// <summary>
    /// The protected SerializationInfo constructor supports deserialization, matching the
    /// Serializable attribute; the error code travels through SetupException.
    /// </summary>
    [Serializable]
    public class DriverInstallerException : SetupException
    {
        public DriverInstallerException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        public DriverInstallerException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }

        protected DriverInstallerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
