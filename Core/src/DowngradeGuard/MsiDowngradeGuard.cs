/*
 * Sets a global atom and then installs two downgrade-guard MSI packages that ship as embedded
 * resources. InstallAsync extracts each package into a secure directory from the factory and hands
 * it to the MSI API. The synchronous Install blocks on InstallAsync. The allow checks consult
 * nothing and always return true.
 */
namespace Core.DowngradeGuard
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using Core.EmbeddedResources;
    using Interfaces.Core;
    using Interfaces.Core.DowngradeGuard;
    using Interfaces.Core.EmbeddedResource;
    using Interfaces.Core.SystemApi;
    using Interfaces.Logging;
    using SetupRST.Tools;

    public class MsiDowngradeGuard : IDowngradeGuard
    {
        /// <summary>
        /// Global atom name set before the downgrade guard packages are installed.
        /// </summary>
        private static string DOWNGRADE_CHECK_ATOM_NAME = "RST_DOWNGRADE_CHECK_ATOM";
        private readonly ILogger _logger;
        private readonly Func<ISecureDirectory> _secureDirFactory;
        private readonly IEmbeddedResourceExtractor _resExtractor;
        private readonly IMsiApi _msiApi;
        private readonly IGlobalAtomApi _atomApi;

        public MsiDowngradeGuard(
            ILogger logger,
            Func<ISecureDirectory> secureDirFactory,
            IEmbeddedResourceExtractor extractor,
            IMsiApi msiApi,
            IGlobalAtomApi atomApi)
        {
            _logger = logger;
            _secureDirFactory = secureDirFactory;
            _resExtractor = extractor;
            _msiApi = msiApi;
            _atomApi = atomApi;

            logger.ThrowOnNull(nameof(logger));
            secureDirFactory.ThrowOnNull(nameof(secureDirFactory));
            extractor.ThrowOnNull(nameof(extractor));
            msiApi.ThrowOnNull(nameof(msiApi));
            atomApi.ThrowOnNull(nameof(atomApi));
        }

        public void Install()
        {
            // Blocks the calling thread until installation ends, and Task.Wait wraps any thrown
            // SetupException in an AggregateException.
            InstallAsync().Wait();
        }

        public async Task InstallAsync()
        {
            try
            {
                _atomApi.SetAtom(DOWNGRADE_CHECK_ATOM_NAME);

                // The secure directory is disposed only after both packages are installed, so both
                // extracted MSI files stay in place while the installer uses them.
                using (var secureDir = _secureDirFactory())
                {
                    var msi = Path.Combine(secureDir.SecurePath, "RstDowngradeGuard.msi");
                    await _resExtractor.ExtractToFileAsync(EmbeddedResource.RstDowngradeGuardMsi, msi);
                    // The RST package goes first; if extracting or installing it throws, the
                    // Optane package is not attempted.
                    await _msiApi.InstallPackage(msi);

                    var optaneMsi = Path.Combine(secureDir.SecurePath, "OptaneDowngradeGuard.msi");
                    await _resExtractor.ExtractToFileAsync(EmbeddedResource.OptaneDowngradeGuardMsi, optaneMsi);
                    await _msiApi.InstallPackage(optaneMsi);
                }
            }
            catch (SetupException e)
            {
                // A SetupException is logged and rethrown unchanged, keeping its own error code.
                _logger.Error(e, "Failed to install downgrade guard MSI packages.");
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to install downgrade guard MSI packages.");
                // Any other exception type is logged and wrapped with InternalErrorCode.Unknown,
                // so callers only see SetupException from this method.
                throw new SetupException(InternalErrorCode.Unknown, "Failed to install downgrade guard MSI packages. Unexpected generic exception.", e);
            }
        }

        public bool IsAllowed(System.Version installedVersion)
        {
            return true;
        }

        public async Task<bool> IsAllowedAsync(System.Version installedVersion)
        {
            return true;
        }
    }
}
