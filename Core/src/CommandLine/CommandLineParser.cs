/*
 * Turns an argument array into settings on an IConfig. Each argument is matched against a slash,
 * double-dash or single-dash prefix and looked up case-insensitively among a fixed set of option
 * objects. If the option takes parameters, the following arguments are taken from the same queue,
 * validated by the option and handed to its SetConfig. Unmatched strings and unknown names are
 * only logged and skipped. Failures while collecting, validating or applying are gathered so
 * parsing goes on, then raised together as one AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Core.CommandLine.Options;
using Interfaces.Core;
using Interfaces.Core.Config;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using SetupRST.Tools;

namespace Core.CommandLine
{
    /// <summary>
    /// This class is responsible for reading and parsing command line parameters.
    /// </summary>
    public class CommandLineParser
    {
        private ILogger logger;

        /// <summary>
        /// Base constructor.
        /// </summary>
        /// <param name="logger"> Log for outputting information of parser work.</param>
        /// <param name="fileSystem"> Interface to system.io objects.</param>
        public CommandLineParser(ILogger logger, IFileSystem fileSystem)
        {
            // Both dependencies are checked up front; fileSystem is not kept here but handed to
            // the options that resolve or check paths.
            logger.ThrowOnNull(nameof(logger));
            fileSystem.ThrowOnNull(nameof(fileSystem));

            this.logger = logger;

            // Short and full names must stay unique across this list, because the SingleOrDefault
            // lookup in Parse throws if two entries match the same name, and that lookup sits
            // outside the per-option try block.
            AvailableOptions = new ICommandLineOption[]
            {
                new HelpCommandLineOption(),
                new ReportCommandLineOption(fileSystem),
                new ReportFileCommandLineOption(fileSystem),
                new SilentCommandLineOption(),
                new RaidSwitchCommandLineOption(),
                new RaidSwitchResultCommandLineOption(dir => new SecureDirectory(fileSystem, dir)),
                new NoDriverCommandLineOption(),
                new OnlyDriverCommandLineOption(),
                new ExtractDriversCommandLineOption(fileSystem),
                new AcceptEulaCommandLineOption(),
                new LauncherPathCommandLineOption(fileSystem),
            };
        }

        /// <summary>
        /// Available command line options.
        /// </summary>
        public IEnumerable<ICommandLineOption> AvailableOptions { get; }

        /// <summary>
        /// The prefix must start the string or follow whitespace, so "a/b" does not match while
        /// "/s", "--silent" and "-?" do; the group takes the run of non-space characters after the
        /// prefix, so "--report" gives "report", since "--" is tried before "-".
        /// </summary>
        private const string OptionGroup = "optionName";

        /// <summary>
        /// Pattern for recognizing options in command line.
        /// </summary>
        private readonly string OptionPattern = $"(?:^|\\s)(?:\\/|--|-)(?<{OptionGroup}>\\S+)";

        /// <summary>
        /// Parses given strings.
        /// </summary>
        /// <param name="args">Strings to parse.</param>
        /// <param name="config">Configuration parsed from command line.</param>
        /// <exception cref="AggregateException">Thrown when parsing process failed.</exception>
        public void Parse(string[] args, IConfig config)
        {
            // A queue lets GetParameters take an option's parameters from the same stream, so they
            // are not parsed again as arguments.
            Queue<string> queue = new Queue<string>(args);
            List<Exception> exceptions = new List<Exception>();
            while (queue.Count > 0)
            {
                string s = queue.Dequeue();
                // The match is not anchored at the end, so "/s extra" is still recognised and only
                // "s" is captured.
                Match match = Regex.Match(s, OptionPattern);
                if (!match.Success)
                {
                    logger.Warn($"String: {s} not recognized");
                    continue;
                }

                // Lowering both sides makes lookup case-insensitive, so "/AcceptEULA" finds
                // "accepteula" and "-raidswitchresult" finds "RaidSwitchResult".
                string optionName = match.Groups[OptionGroup].ToString().ToLower();
                logger.Info($"String: {s} recognized as \"{optionName}\" option");
                // An option with no short name yields null from ?. and can only match through its
                // full name.
                var availableOption = AvailableOptions.SingleOrDefault(o => o.ShortName?.ToLower() == optionName || o.FullName?.ToLower() == optionName);
                if (availableOption == null)
                {
                    logger.Warn($"\"{optionName}\" not found in known options list.");
                    continue;
                }

                logger.Info($"Option: {availableOption.FullName}");

                // Options without parameters receive this empty sequence in SetConfig.
                IEnumerable<string> parameters = Enumerable.Empty<string>();

                try
                {
                    if (availableOption.ParamsNumber > 0)
                    {
                        parameters = GetParameters(queue, availableOption);

                        logger.Info("Parameters: " + string.Join(",", parameters));

                        availableOption.Validate(parameters);

                        logger.Info("Parameters successfully validated.");
                    }

                    logger.Info("Setting config.");
                    availableOption.SetConfig(config, parameters);
                }
                catch (Exception ex)
                {
                    // Recording instead of rethrowing lets later arguments still be applied, so
                    // one run reports every bad option at once.
                    exceptions.Add(ex);
                }
            }

            if (exceptions.Count > 0)
            {
                throw new AggregateException("Parsing command line failed.", exceptions);
            }
        }

        /// <summary>
        /// Gets provided parameters for certain command line option.
        /// </summary>
        /// <param name="queue">Remaining command line arguments.</param>
        /// <param name="option">Single command line option.</param>
        /// <returns>List of parameters of given option.</returns>
        private IEnumerable<string> GetParameters(Queue<string> queue, ICommandLineOption option)
        {
            // Example: "/report" as the last argument leaves an empty queue against ParamsNumber
            // 1, so this throws before anything is taken.
            if (option.ParamsNumber > queue.Count)
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters, "Insufficient number of parameters");
            }
            List<string> list = new List<string>();
            for (int i = 0; i < option.ParamsNumber; i++)
            {
                // With "/r /s", "/s" is seen here and not dequeued, so it is parsed as its own
                // option on the next pass; any parameters already taken for the failing option are
                // gone.
                if (Regex.Match(queue.Peek(), OptionPattern).Success)
                {
                    throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters, "Option parameter expected but another option found");
                }
                list.Add(queue.Dequeue());
            }
            return list;
        }
    }
}
