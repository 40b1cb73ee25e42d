/*
 * Sends every log message to a single NLog file target that can be rebuilt while the program runs.
 * Both constructors and later callers go through ChangeConfig. ChangeConfig builds a FileTarget
 * from an ILoggerConfig, installs it as the whole NLog configuration and logs where the file is.
 * The Info, Warn and Error members pass straight through to one named NLog logger.
 */
using System;
using System.IO;
using Interfaces.Logging;
using NLog;
using NLog.Config;
using NLog.Targets;
using SetupRST.Tools;
using ILogger = Interfaces.Logging.ILogger;

namespace SetupRST
{
    /// <summary>
    /// Writes the setup log through one NLog file target; the messages use NLog's templates, such as
    /// {value1}.
    /// </summary>
    public class Logger : ILogger
    {
        /// <summary>
        /// Fetched once. NLog reconfigures existing loggers when LogManager.Configuration is
        /// replaced, so this same instance follows every later ChangeConfig.
        /// </summary>
        private readonly NLog.Logger _logger = LogManager.GetLogger("SetupRST");

        public Logger()
            : this(new LoggerConfig())
        {
        }

        public Logger(ILoggerConfig config)
        {
            ChangeConfig(config);
        }

        /// <inheritdoc/>
        public string LogPath { get; private set; }

        /// <inheritdoc/>
        public void ChangeConfig(ILoggerConfig config)
        {
            config.ThrowOnNull(nameof(config));

            // A relative directory resolves against the current working directory, and LogPath
            // keeps the absolute form.
            LogPath = Path.GetFullPath(config.LogDirPath);
            var target = new FileTarget("log")
            {
                FileName = Path.Combine(LogPath, config.LogFileName),
                ArchiveAboveSize = config.ArchiveAboveSize,
                ArchiveFileName = Path.Combine(LogPath, config.ArchiveFileName),
                Layout = "${longdate} ${level:uppercase=true} ${message}${onexception:${newline}${exception:format=tostring}}",
            };
            var nlogConfig = new LoggingConfiguration();
            // Only levels Info through Fatal reach the file, so Debug and Trace messages are
            // dropped.
            nlogConfig.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, target);
            // Assigning replaces the whole NLog configuration, so a target installed by an earlier
            // call stops receiving messages from here on.
            LogManager.Configuration = nlogConfig;
            _logger.Info($"Log file: {target.FileName}{(config.ReportFileSwitchUsed ? " (/reportfile)" : string.Empty)}");
        }

        public void Info(string message, object obj) => _logger.Info(message, obj);

        public void Info(string message) => _logger.Info(message);

        public void Warn(string message) => _logger.Warn(message);

        public void Warn(string message, object obj) => _logger.Warn(message, obj);

        public void Warn(Exception exception, string message) => _logger.Warn(exception, message);

        public void Error(string message) => _logger.Error(message);

        public void Error(Exception exception) => _logger.Error(exception);

        public void Error(Exception exception, string message) => _logger.Error(exception, message);
    }
}
