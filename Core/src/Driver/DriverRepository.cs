/*
 * Unpacks the embedded driver zip archives into a secure directory and records the resulting
 * folder on each bundle. The five bundles are static, so every repository instance hands out the
 * same objects, and a Path set through one instance is visible through all others. LoadBundles
 * walks them in a fixed order through ExtractDriverPackage. That method copies the zip out of the
 * assembly resources, clears any earlier extraction folder and unzips into it.
 * ExtractDriverPackageAsync does the same without blocking on the copy and the unzip.
 */
namespace Core.Driver
{
    using System;
    using System.Threading.Tasks;
    using Core.EmbeddedResources;
    using Interfaces.Core;
    using Interfaces.Core.Driver;
    using Interfaces.Core.EmbeddedResource;
    using Interfaces.Core.SystemApi;
    using Interfaces.Logging;
    using SetupRST.Tools;

    /// <summary>
    /// Driver repository.
    /// </summary>
    public class DriverRepository : IDriverRepository
    {
        /// <summary>
        /// Each bundle pairs a display name, which also becomes the extraction folder name, with
        /// the zip file name and the embedded resource it is copied from.
        /// </summary>
        private static IDriverBundle _legacyDriver = new DriverBundle("Legacy", "driver.zip", EmbeddedResource.Driver);
        private static IDriverBundle _vmdDriver = new DriverBundle("VMD", "VMD-driver.zip", EmbeddedResource.VmdDriver);
        private static IDriverBundle _hsaComponent = new DriverBundle(
            "HsaComponent",
            "HsaComponent.zip",
            EmbeddedResource.HsaComponent);
        private static IDriverBundle _hsaExtension = new DriverBundle(
            "HsaExtension",
            "HsaExtension.zip",
            EmbeddedResource.HsaExtension);
        private static IDriverBundle _pinningComponent = new DriverBundle(
            "PinningComponent",
            "PinningComponent.zip",
            EmbeddedResource.PinningComponent);

        private readonly ILogger _logger;
        private readonly IEmbeddedResourceExtractor _embeddedResourceExtractor;
        private readonly IFileSystem _fileSystemApi;

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverRepository"/> class.
        /// </summary>
        /// <param name="logger">Loggger instance.</param>
        /// <param name="embeddedResourceExtractor">Instance of resource extractor.</param>
        /// <param name="fileSystemApi">File system api for drives access.</param>
        public DriverRepository(ILogger logger, IEmbeddedResourceExtractor embeddedResourceExtractor, IFileSystem fileSystemApi)
        {
            _logger = logger;
            _embeddedResourceExtractor = embeddedResourceExtractor;
            _fileSystemApi = fileSystemApi;

            // Each dependency is checked after assignment, so a null argument makes the
            // constructor throw before the instance is usable.
            _logger.ThrowOnNull(nameof(_logger));
            _embeddedResourceExtractor.ThrowOnNull(nameof(_embeddedResourceExtractor));
            _fileSystemApi.ThrowOnNull(nameof(_fileSystemApi));
        }

        /// <summary>
        /// Gets HsaComponent driver bundle.
        /// </summary>
        public IDriverBundle HsaComponent => _hsaComponent;

        /// <summary>
        /// Gets HsaExtension driver bundle.
        /// </summary>
        public IDriverBundle HsaExtension => _hsaExtension;

        /// <summary>
        /// Gets Legacy driver bundle.
        /// </summary>
        public IDriverBundle LegacyDriver => _legacyDriver;

        /// <summary>
        /// Gets VmdDriver driver bundle.
        /// </summary>
        public IDriverBundle VmdDriver => _vmdDriver;

        /// <summary>
        /// Gets PinningComponent driver bundle.
        /// </summary>
        public IDriverBundle PinningComponent => _pinningComponent;

        /// <summary>
        /// Loads and extracts all RST bundles from embedded resources.
        /// </summary>
        /// <param name="secureDirectory">Secure directory to use.</param>
        public void LoadBundles(ISecureDirectory secureDirectory)
        {
            // Extraction stops at the first bundle that throws; bundles already done keep their
            // new Path, while later ones keep whatever Path they had.
            ExtractDriverPackage(_legacyDriver, secureDirectory);
            ExtractDriverPackage(_vmdDriver, secureDirectory);
            ExtractDriverPackage(_hsaComponent, secureDirectory);
            ExtractDriverPackage(_hsaExtension, secureDirectory);
            ExtractDriverPackage(_pinningComponent, secureDirectory);
        }

        public void ExtractDriverPackage(IDriverBundle driverPackage, ISecureDirectory secureDir)
        {
            driverPackage.ThrowOnNull();
            secureDir.ThrowOnNull();

            // Both the zip and the extracted folder sit directly in the secure directory, e.g.
            // SecurePath\driver.zip and SecurePath\Legacy for the legacy bundle.
            var destinationPath = secureDir.SecurePath;

            if (driverPackage == null)
            {
                throw new SetupException(InternalErrorCode.DriverRepository_DriverExtractFailed, "DriverPackage is null", new ArgumentNullException(nameof(driverPackage)));
            }

            _logger.Info("Extracting " + driverPackage.Name + " drivers");
            var zipPath = _fileSystemApi.Path.Combine(destinationPath, driverPackage.ZipFileName);
            // This copy runs outside the try, so a failure here propagates with the extractor's
            // own exception instead of DriverExtractFailed.
            _embeddedResourceExtractor.ExtractToFile(driverPackage.EmbeddedResource, zipPath);
            var unzippedDriversPath = _fileSystemApi.Path.Combine(destinationPath, driverPackage.Name);

            try
            {
                // A folder left by an earlier extraction is deleted recursively first, so the
                // result contains only files from the current zip.
                if (_fileSystemApi.Directory.Exists(unzippedDriversPath))
                {
                    _fileSystemApi.Directory.Delete(unzippedDriversPath, true);
                }

                _fileSystemApi.File.ExtractFromZip(zipPath, unzippedDriversPath);
            }
            catch (Exception e)
            {
                // Every failure, including delete and access errors, is reported as DriverRepository_DriverExtractFailed.
                throw new SetupException(InternalErrorCode.DriverRepository_DriverExtractFailed, $"Extracting file {zipPath} to {unzippedDriversPath} failed", e);
            }

            // Path is assigned only after the unzip succeeded; on any failure above, it keeps its
            // previous value.
            driverPackage.Path = unzippedDriversPath;
        }

        public async Task ExtractDriverPackageAsync(IDriverBundle driverPackage, ISecureDirectory secureDir)
        {
            driverPackage.ThrowOnNull();
            secureDir.ThrowOnNull();

            var destinationPath = secureDir.SecurePath;

            if (driverPackage == null)
            {
                throw new SetupException(InternalErrorCode.DriverRepository_DriverExtractFailed, "DriverPackage is null", new ArgumentNullException(nameof(driverPackage)));
            }

            _logger.Info("Extracting " + driverPackage.Name + " drivers");
            var zipPath = _fileSystemApi.Path.Combine(destinationPath, driverPackage.ZipFileName);
            // Same layout and steps as ExtractDriverPackage; the resource copy is awaited and also
            // stays outside the try.
            await _embeddedResourceExtractor.ExtractToFileAsync(driverPackage.EmbeddedResource, zipPath);
            var unzippedDriversPath = _fileSystemApi.Path.Combine(destinationPath, driverPackage.Name);

            try
            {
                // The existence check and recursive delete still run synchronously on the calling
                // thread; only the unzip is moved to the thread pool.
                if (_fileSystemApi.Directory.Exists(unzippedDriversPath))
                {
                    _fileSystemApi.Directory.Delete(unzippedDriversPath, true);
                }

                await Task.Run(() =>
                {
                    _fileSystemApi.File.ExtractFromZip(zipPath, unzippedDriversPath);
                });
            }
            catch (Exception e)
            {
                // Failures in the delete or the unzip, including those from the thread-pool task,
                // are wrapped as DriverRepository_DriverExtractFailed.
                throw new SetupException(InternalErrorCode.DriverRepository_DriverExtractFailed, $"Extracting file {zipPath} to {unzippedDriversPath} failed", e);
            }

            // As in the synchronous version, Path is set only once the awaited unzip has
            // completed.
            driverPackage.Path = unzippedDriversPath;
        }
    }
}
