/*
 * Config rule that rejects silent mode without EULA acceptance, except in ExtractDrivers mode,
 * using the Setup_Eula_Not_Accepted code.
 */
using Core.CommandLine;
using Interfaces.Core;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.Config
{
    /// <summary>
    /// Validation of silent mode requiring EULA acceptance.
    /// </summary>
    public class SilentOnlyWithAcceptEulaValidationRule : IConfigValidationRule
    {

        /// <inheritdoc />
        public void Validate(IConfig config)
        {
            config.ThrowOnNull(nameof(config));

            // "/s" alone fails; "/s /accepteula" passes, and so does "/extractdrivers x", which
            // turns silent mode on by itself.
            if (config.SilentMode && !config.EulaAccepted && config.SetupMode != SetupMode.ExtractDrivers)
            {
                throw new CommandLineParserException(InternalErrorCode.Setup_Eula_Not_Accepted, "The silent mode (/s) requires confirmation of End User License Agreement by providing mandatory command line option /acceptEULA.");
            }
        }
    }
}
