using Interfaces.Logging;

namespace SetupRST
{
    /// <inheritdoc cref="ILoggerConfig"/>
    public class LoggerConfig : ILoggerConfig
    {
        /// <inheritdoc/>
        public long ArchiveAboveSize { get; set; } = 10 * 1024 * 1024;

        /// <inheritdoc/>
        public string ArchiveFileName { get; set; } = "SetupRST.{#}.log";

        /// <inheritdoc/>
        public string LogDirPath { get; set; } = System.IO.Path.GetTempPath();

        /// <inheritdoc/>
        public string LogFileName { get; set; } = "SetupRST.log";

        /// <inheritdoc/>
        public bool ReportFileSwitchUsed { get; set; }
    }
}
