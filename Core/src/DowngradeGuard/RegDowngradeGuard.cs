/*
 * Records and enforces a minimum version and a feature mask for downgrades, stored as two values
 * under HKLM SOFTWARE\Intel\RST. Install writes this guard's own minimum version and required
 * features. IsAllowed later reads whatever values are present and compares them with the version
 * being installed. Registry failures are non-fatal either way: Install only logs a warning, and
 * IsAllowed then allows the installation. The async methods run the synchronous ones on the thread
 * pool.
 */
namespace Core.DowngradeGuard
{
    using System;
    using System.Threading.Tasks;
    using Interfaces.Core.DowngradeGuard;
    using Interfaces.Core.SystemApi;
    using Interfaces.Logging;
    using SetupRST.Tools;

    /// <summary>
    /// Downgrade guard that relies on a registry entry to enforce version requirements.
    /// </summary>
    public class RegDowngradeGuard : IDowngradeGuard
    {
        /// <summary>
        /// The guard's min version is 17.5.
        /// </summary>
        private static readonly System.Version MIN_DOWNGRADE_VERSION = new System.Version("17.5");

        /// <summary>
        /// This guard does not enforce any requirement or provide any features.
        /// </summary>
        private const DowngradeRequiredFeatures REQUIRED_FEATURES = DowngradeRequiredFeatures.None;
        private const DowngradeRequiredFeatures PROVIDED_FEATURES = DowngradeRequiredFeatures.None;
        private readonly ILogger _logger;
        private readonly IRegistryApi _regApi;
        private const string _relativeRstRegKeyPath = "SOFTWARE\\Intel\\RST";
        private const string _downgradeVersionValueName = "DowngradeAllowedVersion";
        private const string _downgradeRequiredFeatures = "DowngradeRequiredFeatures";

        public RegDowngradeGuard(ILogger logger, IRegistryApi regApi)
        {
            _logger = logger;
            _regApi = regApi;

            _logger.ThrowOnNull(nameof(logger));
            _regApi.ThrowOnNull(nameof(regApi));
        }

        public void Install()
        {
            try
            {
                // Only Major and Minor are written, so the stored string is "17.5".
                _regApi.SetValue(
                    RegistryRootKeyName.LocalMachine,
                    _relativeRstRegKeyPath,
                    _downgradeVersionValueName,
                    $"{MIN_DOWNGRADE_VERSION.Major}.{MIN_DOWNGRADE_VERSION.Minor}",
                    RegistryApiValueKind.String);

                // Stored as a DWORD; with REQUIRED_FEATURES set to None this writes 0.
                _regApi.SetValue(
                    RegistryRootKeyName.LocalMachine,
                    _relativeRstRegKeyPath,
                    _downgradeRequiredFeatures,
                    (uint)REQUIRED_FEATURES,
                    RegistryApiValueKind.DWord);
            }
            catch (Exception e)
            {
                _logger.Warn($"Failed to write downgrade guard requirements to registry. Ignoring. Exception: {e.Message}");
            }
        }

        public async Task InstallAsync()
        {
            await Task.Run(() => { Install(); });
        }

        public bool IsAllowed(System.Version installingVersion)
        {
            try
            {
                System.Version downgradeAllowedVersion = null;
                var downgradeRequiredFeatures = 
                    DowngradeRequiredFeatures.None;

                // A value that exists but is not a string, such as a DWORD, yields null through
                // the as-cast and is handled like a missing entry.
                var downgradeAllowedVersionString = _regApi.GetValue(
                    RegistryRootKeyName.LocalMachine,
                    _relativeRstRegKeyPath,
                    _downgradeVersionValueName,
                    null) as string;

                if (downgradeAllowedVersionString != null)
                {
                    if (!System.Version.TryParse(downgradeAllowedVersionString, out downgradeAllowedVersion))
                    {
                        _logger.Warn("Couldn't parse DowngradeAllowedVersion string {versionString}. Version check will be skipped.", downgradeAllowedVersionString);
                    }
                }
                else
                {
                    _logger.Warn("Downgrade allowed version registry entry was not found. Skipping downgrade version check.");
                }

                // A null version means the check is skipped. For example, stored "18.0" and
                // installing 17.8 gives 18.0 > 17.8, so the result is false; installing 18.0
                // passes because equal versions are allowed.
                if (downgradeAllowedVersion.IsNotNull() && downgradeAllowedVersion > installingVersion)
                {
                    _logger.Warn($"Installing version ({installingVersion}) does not meet downgrade version requirement ({downgradeAllowedVersion}+)");
                    return false;
                }

                // The stored value is converted to the enum's underlying type before the cast, so
                // a boxed DWORD becomes an enum value; when the entry is missing, the None default
                // is used. A value that cannot be converted throws and ends in the catch below.
                downgradeRequiredFeatures =
                    (DowngradeRequiredFeatures)Convert.ChangeType(
                        _regApi.GetValue(
                            RegistryRootKeyName.LocalMachine,
                            _relativeRstRegKeyPath,
                            _downgradeRequiredFeatures,
                            DowngradeRequiredFeatures.None),
                        Enum.GetUnderlyingType(typeof(DowngradeRequiredFeatures)));

                // Passes only when every stored bit is also in REQUIRED_FEATURES. With
                // REQUIRED_FEATURES as None, a stored 0 passes (0 & 0 == 0), while any nonzero
                // value, say 1, fails because 1 & 0 is 0.
                if (((downgradeRequiredFeatures) & REQUIRED_FEATURES) != downgradeRequiredFeatures)
                {
                    _logger.Warn($"Driver being installed does not have all required features: \n" +
                        $"Required: {downgradeRequiredFeatures}\n" +
                        $"Installing: {PROVIDED_FEATURES}");

                    return false;
                }

                _logger.Info("Downgrade check passed.");

                return true;
            }
            catch (Exception e)
            {
                // Any exception while reading or converting is logged and the downgrade is
                // allowed.
                _logger.Warn($"Failed to check downgrade requirements due to exception. Ignoring. {e.Message}");
                return true;
            }
        }

        public async Task<bool> IsAllowedAsync(System.Version installedVersion)
        {
            return await Task.Run(() => IsAllowed(installedVersion));
        }
    }
}
