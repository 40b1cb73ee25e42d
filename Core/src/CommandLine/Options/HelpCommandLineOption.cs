/*
 * Parameterless switch, named "?" or "help", that puts the config into Help mode.
 */
using System.Collections.Generic;
using Interfaces.Core;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// Option responsible for displaying help.
    /// </summary>
    public class HelpCommandLineOption : CommandLineOptionBase
    {
        /// <inheritdoc/>
        public override string ShortName => "?";
        /// <inheritdoc/>
        public override string FullName => "help";
        /// <inheritdoc/>
        public override string Description => "Display this help.";
        /// <inheritdoc/>
        public override bool Public => true;

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            // SetupMode holds one value, so the mode option parsed last wins; "/? /extractdrivers
            // x" ends in ExtractDrivers mode.
            config.SetupMode = SetupMode.Help;
        }
    }
}
