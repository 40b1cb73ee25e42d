/*
 * Names the files embedded in the setup assembly as fixed IEmbeddedResource instances that the
 * extractor looks up by manifest resource name. The constructor is private, so instances come only
 * from the nine static properties, each created once when the class is first used and then shared.
 */
using Interfaces.Core.EmbeddedResource;

namespace Core.EmbeddedResources
{
    public class EmbeddedResource : IEmbeddedResource
    {
        private EmbeddedResource(string name)
        {
            Name = name;
        }

        #region IEmbeddedResource Members

        public string Name { get; private set; }

        #endregion

        #region Static configuration

        /// <summary>
        /// Each string must equal the manifest resource name exactly, or extraction fails with a
        /// FileNotFoundException wrapped in an extractor exception.
        /// </summary>
        public static IEmbeddedResource Driver { get; } = new EmbeddedResource("SetupRST.Driver.zip");
        public static IEmbeddedResource VmdDriver { get; } = new EmbeddedResource("SetupRST.VMD-Driver.zip");
        public static IEmbeddedResource Smoi { get; } = new EmbeddedResource("SetupRST.Smoi.exe");
        public static IEmbeddedResource SmoiLauncher { get; } = new EmbeddedResource("SetupRST.SmoiLauncher.exe");
        public static IEmbeddedResource RstDowngradeGuardMsi { get; } = new EmbeddedResource("SetupRST.RstDowngradeGuard.msi");
        public static IEmbeddedResource OptaneDowngradeGuardMsi { get; } = new EmbeddedResource("SetupRST.OptaneDowngradeGuard.msi");
        public static IEmbeddedResource HsaComponent { get; } = new EmbeddedResource("SetupRST.HsaComponent.zip");
        public static IEmbeddedResource HsaExtension { get; } = new EmbeddedResource("SetupRST.HsaExtension.zip");
        public static IEmbeddedResource PinningComponent { get; } = new EmbeddedResource("SetupRST.PinningComponent.zip");

        #endregion
    }
}
