/*
 * Parameterless switch, named "nodrv" or "nodriver", that sets the NoDriver flag;
 * NoDriverOnlyDriverValidationRule rejects it together with OnlyDriver.
 */
using System.Collections.Generic;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// Option for installation without the driver.
    /// </summary>
    public class NoDriverCommandLineOption : CommandLineOptionBase
    {

        /// <inheritdoc/>
        public override string ShortName => "nodrv";

        /// <inheritdoc/>
        public override string FullName => "nodriver";

        /// <inheritdoc/>
        public override string Description => "Installs only Intel Optane® Optane™ Memory and Storage Management.";

        /// <inheritdoc/>
        public override bool Public => true;

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            // Repeating the switch has no further effect, since it only ever sets the flag to
            // true.
            config.NoDriver = true;
        }
    }
}
