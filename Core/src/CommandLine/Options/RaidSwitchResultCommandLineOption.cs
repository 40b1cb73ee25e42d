/*
 * Option hidden from the public list that takes a numeric return code and a directory, in that
 * order, and puts the config into RaidSwitchSafeMode. Validate only checks how many arguments
 * there are; SetConfig converts the first to a uint and passes the second through the factory
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.Core;
using Interfaces.Core.Config;
using SetupRST.Tools;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// RaidSwitchResult option.
    /// </summary>
    public class RaidSwitchResultCommandLineOption : CommandLineOptionBase
    {
        /// <summary>
        /// Turns the directory argument into an ISecureDirectory; the parser supplies one that
        /// builds SecureDirectory over its file system.
        /// </summary>
        private Func<string, ISecureDirectory> _secureDirFactory;

        /// <inheritdoc/>
        public RaidSwitchResultCommandLineOption(Func<string, ISecureDirectory> secureDirFactory)
        {
            _secureDirFactory = secureDirFactory;
        }

        /// <inheritdoc/>
        public override IEnumerable<string> ParamsNames { get; } = new string[]
        {
            "return code",
            "installation directory",
        };

        /// <inheritdoc/>
        public override string FullName => "RaidSwitchResult";

        /// <inheritdoc/>
        public override int ParamsNumber => 2;

        /// <inheritdoc/>
        public override string Description => "This switch is provided to setup application on first boot after RAID switch operation.";

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));
            parameters.ThrowOnNull(nameof(parameters));

            // The array gives indexed access in ParamsNames order: return code first, then
            // directory.
            var arguments = parameters.ToArray();

            config.SetupMode = SetupMode.RaidSwitchSafeMode;
            // Validate does not check the format, so "abc" raises FormatException and "-1" or
            // anything above 4294967295 raises OverflowException here; the parser collects it like
            // any other option failure.
            config.SafeModeInstReturnCode = Convert.ToUInt32(arguments[0]);
            config.SafeModeInstDir = _secureDirFactory(arguments[1]);
        }

        /// <inheritdoc/>
        public override void Validate(IEnumerable<string> parameters)
        {
            parameters.ThrowOnNull(nameof(parameters));

            // GetParameters already returns exactly ParamsNumber items, so this matters only when
            // Validate is called directly.
            if (parameters.Count() != ParamsNumber)
            {
                throw new CommandLineParserException(
                    InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters,
                    $"Raid switch result has not enough parameters. Expected {ParamsNumber}, actual {parameters.Count()}");
            }
        }
    }
}
