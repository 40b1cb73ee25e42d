/*
 * Logging facade with Info, Warn and Error overloads taking a message, an extra object or an
 * exception, plus LogPath and ChangeConfig to apply an ILoggerConfig.
 */
using System;

namespace Interfaces.Logging
{
    public interface ILogger
    {
        string LogPath { get; }

        void Info(string message, object obj);

        void Info(string message);

        void Warn(string message);

        void Warn(string message, object obj);

        void Warn(Exception exception, string message);

        void Error(string message);

        void Error(Exception exception);

        void Error(Exception exception, string message);

        void ChangeConfig(ILoggerConfig config);
    }
}
