using System.Collections.Generic;
using Interfaces.Core;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// Enforces switch from AHCI to RAID mode when installing in silent mode.
    /// </summary>
    public class RaidSwitchCommandLineOption : CommandLineOptionBase
    {

        /// <inheritdoc/>
        public override string FullName => "raidswitch";

        /// <inheritdoc/>
        public override string Description => "Enforces switch from AHCI to RAID mode when installing in silent mode.";

        /// <inheritdoc/>
        public override bool Public => true;

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));

            // Sets only the mode; SilentRaidSwitchValidationRule rejects it later unless /s is
            // also present.
            config.SetupMode = SetupMode.RaidSwitch;
        }
    }
}
