/*
 * Mutable settings object filled by the command-line options and then checked as a whole. Validate
 * runs every rule in the static list in turn, so one failing rule does not hide another. Each
 * CommandLineParserException is collected and all are thrown together; exceptions of other types
 * are not caught and stop validation at once.
 */
using System;
using System.Collections.Generic;
using Core.CommandLine;
using Interfaces.Core;
using Interfaces.Core.Config;

namespace Core.Config
{
    /// <inheritdoc cref="IConfig"/>
    public class Config : IConfig
    {
        /// <summary>
        /// Shared by all instances; the order here is the order failures appear inside the
        /// AggregateException.
        /// </summary>
        private static IConfigValidationRule[] _rules = new IConfigValidationRule[]
        {
            new SilentRaidSwitchValidationRule(),
            new NoDriverOnlyDriverValidationRule(),
            new SilentOnlyWithAcceptEulaValidationRule()
        };

        /// <inheritdoc/>
        public string ExtractDriversRootPath { get; set; }

        /// <inheritdoc/>
        public string LegacyMsiLogPath { get; set; }

        /// <inheritdoc/>
        public string LogDirPath { get; set; }

        /// <inheritdoc/>
        public string LogFilePath { get; set; }

        /// <inheritdoc/>
        public bool NoDriver { get; set; }

        /// <inheritdoc/>
        public bool OnlyDriver { get; set; }

        /// <inheritdoc/>
        public bool ReportFileSwitch { get; set; }

        /// <inheritdoc/>
        public uint SafeModeInstReturnCode { get; set; }

        /// <inheritdoc/>
        public ISecureDirectory SafeModeInstDir { get; set; }
        /// <inheritdoc/>
        public SetupMode SetupMode { get; set; } = SetupMode.Default;
        /// <inheritdoc/>
        public bool SilentMode { get; set; }

        /// <inheritdoc/>
        public bool EulaAccepted { get; set; }

        /// <inheritdoc/>
        public string NativeLauncherPath { get; set; }

        /// <summary>
        /// Rules look at combined flags, so this belongs after parsing has applied every option;
        /// "/s" without "/accepteula" fails only at this point, not during Parse.
        /// </summary>
        public void Validate()
        {
            var exceptions = new List<CommandLineParserException>();
            foreach (var rule in _rules)
            {
                try
                {
                    rule.Validate(this);
                }
                catch (CommandLineParserException e)
                {
                    // Collecting instead of rethrowing means "/s /nodrv /onlydriver" reports both
                    // the EULA and the driver conflict.
                    exceptions.Add(e);
                }
            }

            if (exceptions.Count > 0)
            {
                throw new AggregateException("Config validation failed.", exceptions);
            }
        }
    }
}
