/*
 * Parameterless switch, named "s" or "silent", that turns on silent mode.
 */
using System.Collections.Generic;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// Option enforcing silent mode.
    /// </summary>
    public class SilentCommandLineOption : CommandLineOptionBase
    {

        /// <inheritdoc/>
        public override string ShortName => "s";

        /// <inheritdoc/>
        public override string FullName => "silent";

        /// <inheritdoc/>
        public override string Description => "Does not display any setup dialogs (silent install).";

        /// <inheritdoc/>
        public override bool Public => true;

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            // Config.Validate then requires EulaAccepted as well, unless the mode is
            // ExtractDrivers; RaidSwitch mode cannot pass validation without this flag.
            config.SilentMode = true;
        }
    }
}
