/*
 * Logs the raw arguments and fills a Config from them, stopping with INVALID_COMMAND_LINE on parse
 * or validation errors. It may then move the log elsewhere. Help mode prints the public options;
 * any other mode builds its procedure and runs it to completion on the calling thread. The result
 * becomes the exit code: INSTALL_FAILURE on failure, otherwise SUCCESS or SUCCESS_REBOOT_REQUIRED.
 * Report sends each parse message or result code both to the console and to the error log.
 * CreateSetupProcedure wires the real dependencies for each mode.
 */
using System;
using System.Linq;
using Core;
using Core.Cim;
using Core.CommandLine;
using Core.DowngradeGuard;
using Core.Driver;
using Core.DriverInjection;
using Core.EmbeddedResources;
using Core.Hardware;
using Core.Inf;
using Core.Platform;
using Core.RaidSwitch;
using Core.SystemApi;
using Core.Uefi;
using Interfaces.Core;
using Interfaces.Core.Cim;
using Interfaces.Core.Config;
using Interfaces.Core.Inf;
using Interfaces.Core.RaidSwitch;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using Interfaces.SetupProcedures;
using SetupRST.SetupProcedures;
using Config = Core.Config.Config;

namespace SetupRST
{
    /// <summary>
    /// Console start of the setup: parses the command line and runs the procedure of the chosen mode.
    /// The exit code is a <see cref="WindowsError"/> value.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The logger starts with the LoggerConfig defaults so parsing can already be logged;
            // it is moved only after parsing and validation pass.
            var logger = new Logger();
            var fileSystem = new FileSystem();
            var config = new Config();
            var parser = new CommandLineParser(logger, fileSystem);
            logger.Info("Command line: " + string.Join(" ", args));
            try
            {
                parser.Parse(args, config);
                config.Validate();
            }
            catch (AggregateException e)
            {
                // Parse and Validate report their problems as one AggregateException, and each
                // inner message is shown on its own line before the run stops.
                foreach (var inner in e.InnerExceptions)
                {
                    Report(logger, inner.Message);
                }

                return (int)WindowsError.INVALID_COMMAND_LINE;
            }

            // When both are given, the log file path wins over the log directory; see
            // CreateLoggerConfig.
            if (config.LogDirPath != null || config.LogFilePath != null)
            {
                logger.ChangeConfig(CreateLoggerConfig(config, fileSystem));
            }

            if (config.SetupMode == SetupMode.Help)
            {
                // Options that are not public are left out. Example: full name "a", short name "b"
                // and one parameter "p" prints "/a, /b <p>"; a null short name drops its entry.
                foreach (var option in parser.AvailableOptions.Where(o => o.Public))
                {
                    var names = string.Join(", ", new[] { option.FullName, option.ShortName }.Where(n => n != null).Select(n => "/" + n));
                    Console.WriteLine(string.Join(" ", new[] { names }.Concat(option.ParamsNames.Select(p => "<" + p + ">"))));
                    // Each newline in a description is re-indented, so every description line sits
                    // four spaces in.
                    Console.WriteLine("    " + option.Description.Replace("\n", Environment.NewLine + "    "));
                }

                return (int)WindowsError.SUCCESS;
            }

            ISetupResult result;
            try
            {
                // This blocks until the async procedure finishes. The Progress<int> has no handler
                // attached, so progress reports go nowhere.
                result = CreateSetupProcedure(config, logger, fileSystem).RunSetup(new Progress<int>()).GetAwaiter().GetResult();
            }
            catch (SetupException e)
            {
                // A SetupException thrown while building the procedure, such as for an unknown
                // mode, is turned into the same failed result shape the procedures return.
                logger.Error(e, "Setup could not start.");
                result = new SetupResult(false, false, new[] { e.InternalErrorCode });
            }

            // Errors can hold warning codes even on a successful run, so those are reported while
            // the exit code stays SUCCESS.
            foreach (var code in result.Errors)
            {
                Report(logger, code.ToString());
            }

            logger.Info($"Setup finished. Successful: {result.IsSuccessful}, reboot needed: {result.NeedReboot}");
            // Failure takes precedence, and NeedReboot is ignored when the run did not succeed.
            if (!result.IsSuccessful)
            {
                return (int)WindowsError.INSTALL_FAILURE;
            }

            return (int)(result.NeedReboot ? WindowsError.SUCCESS_REBOOT_REQUIRED : WindowsError.SUCCESS);
        }

        /// <summary>
        /// Creates the procedure of the configured mode with the real classes that it needs.
        /// </summary>
        public static ISetupProcedure CreateSetupProcedure(IConfig config, ILogger logger, IFileSystem fileSystem)
        {
            // One extractor and one driver repository serve whichever mode is built.
            var resourceExtractor = new EmbeddedResourceExtractor(logger, typeof(Program).Assembly);
            var driverRepository = new DriverRepository(logger, resourceExtractor, fileSystem);
            switch (config.SetupMode)
            {
                case SetupMode.ExtractDrivers:
                    // Extraction gets a directory factory that takes the destination path, while
                    // the other modes use parameterless factories for temporary directories.
                    return new ExtractDriversSetupProcedure(logger, driverRepository, dir => new SecureDirectory(fileSystem, dir))
                    {
                        DestinationRootDirectory = config.ExtractDriversRootPath,
                    };
                case SetupMode.Default:
                {
                    var cimHelper = new CimHelper(logger);
                    // InfRepository creates its documents and target-OS versions through these two
                    // factories.
                    var infRepository = new InfRepository(name => new InfDocument(name), new InfParser(fileSystem, s => new InfTargetOsVersion(s)), fileSystem);
                    var atomApi = new GlobalAtomApi(logger);
                    // Both guards are combined into one IDowngradeGuard; the MSI guard also
                    // receives its own temporary-directory factory and the shared atom API.
                    var downgradeGuard = new DowngradeGuardAggregate(
                        new RegDowngradeGuard(logger, new RegistryApi()),
                        new MsiDowngradeGuard(logger, () => new SecureDirectory(fileSystem), resourceExtractor, new MsiApi(logger, fileSystem), atomApi));
                    return new BaseSetupProcedure(
                        logger,
                        config,
                        () => new SecureDirectory(fileSystem),
                        driverRepository,
                        infRepository,
                        CreatePlatformConfiguration(logger, cimHelper, infRepository, new RaidSwitch(logger, new UefiManager(), fileSystem)),
                        downgradeGuard,
                        new DriverInstaller(logger, new NewdevLibWrapper()),
                        () => new DriverInjector(logger, fileSystem, cimHelper, dir => new SecureDirectory(fileSystem, dir)),
                        new RebootPendingApi(logger, atomApi))
                    {
                        // HSA is installed unless OnlyDriver is set.
                        WillInstallHsa = !config.OnlyDriver,
                    };
                }

                case SetupMode.RaidSwitch:
                {
                    var cimHelper = new CimHelper(logger);
                    var infRepository = new InfRepository(name => new InfDocument(name), new InfParser(fileSystem, s => new InfTargetOsVersion(s)), fileSystem);
                    // The same RaidSwitch object is handed to the platform checks and to the
                    // procedure itself.
                    var raidSwitch = new RaidSwitch(logger, new UefiManager(), fileSystem);
                    // When no launcher path is configured, the location of this executable's
                    // assembly is used as NativeLauncherPath.
                    return new RaidSwitchSetupProcedure(
                        logger,
                        config,
                        () => new SecureDirectory(fileSystem),
                        driverRepository,
                        infRepository,
                        CreatePlatformConfiguration(logger, cimHelper, infRepository, raidSwitch),
                        raidSwitch,
                        resourceExtractor,
                        new SystemRestartApi(cimHelper, logger))
                    {
                        NativeLauncherPath = config.NativeLauncherPath ?? typeof(Program).Assembly.Location,
                    };
                }

                case SetupMode.RaidSwitchSafeMode:
                    return new RaidSwitchFinalizeSetupProcedure(logger, new RaidSwitch(logger, new UefiManager(), fileSystem))
                    {
                        // The integer from the command line is cast directly to WindowsError, so
                        // any value other than the three success codes lands in the finalize
                        // procedure's failure branch.
                        SafeModeReturnCode = (WindowsError)config.SafeModeInstReturnCode,
                        SafeModeTmpDirectory = config.SafeModeInstDir,
                    };
                default:
                    // Help never reaches this switch, because Main returns before building a
                    // procedure.
                    throw new SetupException(
                        InternalErrorCode.DependencyCreation_SetupProcedureNotFound,
                        $"No setup procedure for mode {config.SetupMode}.");
            }
        }

        /// <summary>
        /// Creates the platform checks over the hardware that CIM lists.
        /// </summary>
        public static PlatformConfiguration CreatePlatformConfiguration(ILogger logger, ICimHelper cimHelper, IInfRepository infRepository, IRaidSwitch raidSwitch)
        {
            // One HardwareChecker feeds both the INF checker and the platform configuration.
            var hardwareChecker = new HardwareChecker(logger, cimHelper);
            return new PlatformConfiguration(raidSwitch, infRepository, new InfChecker(logger, hardwareChecker), hardwareChecker);
        }

        private static ILoggerConfig CreateLoggerConfig(IConfig config, IFileSystem fileSystem)
        {
            // The /reportfile flag is carried along so the first line of the new log can note it.
            var loggerConfig = new LoggerConfig { ReportFileSwitchUsed = config.ReportFileSwitch };
            if (config.LogFilePath != null)
            {
                // Example: log file path logs\run.txt with working directory C:\work gives
                // directory C:\work\logs, file name run.txt and archive name run.{#}.txt.
                var logFile = fileSystem.Path.GetFullPath(config.LogFilePath);
                loggerConfig.LogDirPath = fileSystem.Path.GetDirectoryName(logFile);
                loggerConfig.LogFileName = fileSystem.Path.GetFileName(logFile);
                loggerConfig.ArchiveFileName = fileSystem.Path.GetFileNameWithoutExtension(logFile) + ".{#}" + fileSystem.Path.GetExtension(logFile);
            }
            else
            {
                // Only a directory was given, so the file and archive names keep the LoggerConfig
                // defaults.
                loggerConfig.LogDirPath = config.LogDirPath;
            }

            return loggerConfig;
        }

        private static void Report(ILogger logger, string message)
        {
            // Each message goes both to standard output and to the error log.
            Console.WriteLine(message);
            logger.Error(message);
        }
    }
}
