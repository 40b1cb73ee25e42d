/*
 * Unpacks the driver bundles into a caller-chosen directory without installing anything. RunSetup
 * wraps DestinationRootDirectory in a secure directory and lets the repository load its bundles
 * into it on a worker thread. It then returns success with no codes, and a SetupException becomes
 * a failed result with that code.
 */
using System;
using System.Threading.Tasks;
using Core;
using Interfaces.Core;
using Interfaces.Core.Driver;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.Tools;

namespace SetupRST.SetupProcedures
{
    /// <summary>
    /// Unpacks every driver bundle into DestinationRootDirectory, one folder per bundle.
    /// </summary>
    public class ExtractDriversSetupProcedure : IExtractDriversSetupProcedure
    {
        private readonly ILogger _logger;
        private readonly IDriverRepository _driverRepository;
        private readonly Func<string, ISecureDirectory> _secureDirectoryFactory;

        public ExtractDriversSetupProcedure(ILogger logger, IDriverRepository driverRepository, Func<string, ISecureDirectory> secureDirectoryFactory)
        {
            _logger = logger;
            _driverRepository = driverRepository;
            _secureDirectoryFactory = secureDirectoryFactory;
            _logger.ThrowOnNull(nameof(logger));
            _driverRepository.ThrowOnNull(nameof(driverRepository));
            _secureDirectoryFactory.ThrowOnNull(nameof(secureDirectoryFactory));
        }

        /// <inheritdoc/>
        public string DestinationRootDirectory { get; set; }

        /// <inheritdoc/>
        public async Task<ISetupResult> RunSetup(IProgress<int> progress)
        {
            try
            {
                // DestinationRootDirectory must be set before RunSetup, because it is passed to
                // the factory as given.
                _logger.Info("Extracting drivers to " + DestinationRootDirectory);
                // The directory is kept, not disposed: disposing it would delete the drivers.
                var destination = _secureDirectoryFactory(DestinationRootDirectory);
                // Task.Run moves the synchronous unpacking off the calling thread, and its
                // exceptions surface at the await.
                await Task.Run(() => _driverRepository.LoadBundles(destination));
                // Extraction never asks for a reboot.
                return new SetupResult(true, false, new InternalErrorCode[0]);
            }
            catch (SetupException e)
            {
                _logger.Error(e, "Extracting drivers failed.");
                return new SetupResult(false, false, new[] { e.InternalErrorCode });
            }
        }
    }
}
