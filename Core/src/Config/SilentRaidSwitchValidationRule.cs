/*
 * Config rule that allows RaidSwitch mode only when silent mode is also on.
 */
using Core.CommandLine;
using Interfaces.Core;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.Config
{
    /// <summary>
    /// Validation of RaidSwitch mode requiring silent mode.
    /// </summary>
    public class SilentRaidSwitchValidationRule : IConfigValidationRule
    {

        /// <inheritdoc />
        public void Validate(IConfig config)
        {
            config.ThrowOnNull(nameof(config));

            // "/raidswitch" alone fails; "/raidswitch /s" passes this rule, though the EULA rule
            // then still wants /accepteula.
            if (config.SetupMode == SetupMode.RaidSwitch && !config.SilentMode)
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_ValidationFailed, "RaidSwitch may be used only in silent mode (\"/s\").");
            }
        }
    }
}
