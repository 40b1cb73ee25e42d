/*
 * Three severity levels, INFO, WARNING and ERROR, that ILogEntryFormatter.Format receives.
 */
namespace Interfaces.Logging
{
    public enum LogLevel
    {
        INFO,
        WARNING,
        ERROR
    }
}
