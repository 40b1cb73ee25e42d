/*
 * Config rule that fails with ValidationFailed when both NoDriver and OnlyDriver are set; either
 * flag alone, or neither, passes.
 */
using Core.CommandLine;
using Interfaces.Core;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.Config
{
    /// <summary>
    /// Validation od NoDriver and OnlyDriver config options.
    /// </summary>
    public class NoDriverOnlyDriverValidationRule : IConfigValidationRule
    {

        /// <inheritdoc />
        public void Validate(IConfig config)
        {
            config.ThrowOnNull(nameof(config));

            if (config.NoDriver && config.OnlyDriver)
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_ValidationFailed, "The /nodrv and /onlydriver options cannot be specified together");
            }
        }
    }
}
