using System.Threading.Tasks;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Core.Inf;

namespace Interfaces.Core.Driver
{
    /// <summary>
    /// Contains data of an driver file and provides access to its content as a stream
    /// </summary>
    public interface IDriverBundle
    {
        /// <summary>
        /// Source in the bundled resources, extracted to Path.
        /// </summary>
        IEmbeddedResource EmbeddedResource { get; }

        string Name { get; set; }

        string ZipFileName { get; set; }

        string Path { get; set; }

        /// <summary>
        /// False until the bundle is extracted, so Path should not be read before that.
        /// </summary>
        bool IsExtracted { get; }
    }

    public interface IDriverInstaller
    {
        /// <summary>
        /// Installs specified driver on target system
        /// </summary>
        /// <param name="infDocument">The INF.</param>
        /// <param name="forceOnDevice">if set to <c>true</c> install package on device.</param>
        /// <returns>True/False on success or not</returns>
        Task<bool> InstallDriverAsync(IInfDocument infDocument, bool forceOnDevice);
    }

    public interface IDriverRepository
    {
        /// <summary>
        /// Gets hsaExtensionlInfPath property
        /// </summary>
        IDriverBundle HsaExtension { get; }

        /// <summary>
        /// Gets hsaComponentInfPath property
        /// </summary>
        IDriverBundle HsaComponent { get; }

        /// <summary>
        /// Gets driver package
        /// </summary>
        IDriverBundle LegacyDriver { get; }

        IDriverBundle VmdDriver { get; }

        IDriverBundle PinningComponent { get; }

        /// <summary>
        /// Loads driver package for extracting them into given secure directory
        /// </summary>
        void LoadBundles(ISecureDirectory secureDirectory);

        /// <summary>
        /// Extracts specified driver package into secure dir
        /// </summary>
        Task ExtractDriverPackageAsync(IDriverBundle driverPackage, ISecureDirectory secureDir);

        /// <summary>
        /// Extracts specified driver package into secure dir
        /// </summary>
        void ExtractDriverPackage(IDriverBundle driverPackage, ISecureDirectory secureDir);
    }
}
