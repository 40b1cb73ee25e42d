/*
 * Logger settings: archive size threshold and name, log directory and file name, and the
 * report-file switch flag.
 */
namespace Interfaces.Logging
{
    public interface ILoggerConfig
    {
         long ArchiveAboveSize { get; set; }
         string ArchiveFileName { get; set; }
         string LogDirPath { get; set; }
         string LogFileName { get; set; }
        bool ReportFileSwitchUsed { get; set; }
    }
}
