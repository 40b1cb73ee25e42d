/*
 * Builds a log entry string from a message and a LogLevel.
 */
namespace Interfaces.Logging
{
    public interface ILogEntryFormatter
    {
        string Format(string message, LogLevel level);
    }
}
