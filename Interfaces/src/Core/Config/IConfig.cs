/*
 * Holds one run's setup settings: extraction, log and launcher paths, SetupMode, driver, silent,
 * EULA and report switches, plus the safe-mode return code and directory; Validate checks them.
 */
namespace Interfaces.Core.Config
{
    public interface IConfig
    {
        string ExtractDriversRootPath { get; set; }
        string LegacyMsiLogPath { get; set; }
        string LogDirPath { get; set; }
        string LogFilePath { get; set; }
        bool NoDriver { get; set; }
        bool OnlyDriver { get; set; }
        SetupMode SetupMode { get; set; }
        bool SilentMode { get; set; }
        bool EulaAccepted { get; set; }
        bool ReportFileSwitch { get; set; }
        uint SafeModeInstReturnCode { get; set; }
        ISecureDirectory SafeModeInstDir { get; set; }
        string NativeLauncherPath { get; set; }
        void Validate();
    }
}
