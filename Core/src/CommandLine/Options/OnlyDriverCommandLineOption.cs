/*
 * Parameterless switch that sets the OnlyDriver flag; NoDriverOnlyDriverValidationRule rejects it
 * together with NoDriver.
 */
using System.Collections.Generic;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// Option responsible for only drivers installation.
    /// </summary>
    public class OnlyDriverCommandLineOption : CommandLineOptionBase
    {

        /// <inheritdoc/>
        public override string FullName => "onlydriver";

        /// <inheritdoc/>
        public override string Description => "Install only Intel® RST driver";

        /// <inheritdoc/>
        public override bool Public => true;

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            // There is no short name, so only "onlydriver" after any of the three prefixes, in any
            // case, reaches here.
            config.OnlyDriver = true;
        }

    }
}
