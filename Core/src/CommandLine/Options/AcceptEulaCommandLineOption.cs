/*
 * Parameterless switch that marks the EULA as accepted on the config;
 * SilentOnlyWithAcceptEulaValidationRule reads that flag whenever silent mode is on.
 */
using System.Collections.Generic;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// Option for accepting EULA.
    /// </summary>
    public class AcceptEulaCommandLineOption : CommandLineOptionBase
    {
        /// <inheritdoc/>
        public override string Description => "This option is mandatory while silent install and means that you accept the End User License Agreement (EULA)\nPlease read the EULA in the GUI installer before accepting it on the command line.";
        /// <inheritdoc/>
        public override string FullName => "accepteula";
        /// <inheritdoc/>
        public override bool Public => true;

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            // Only the flag is set here; whether it was needed is decided later by
            // Config.Validate.
            config.EulaAccepted = true;
        }
    }
}
