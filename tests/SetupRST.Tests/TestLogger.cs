using System;
using System.Collections.Generic;
using Interfaces.Logging;

namespace SetupRST.Tests
{
    /// <summary>
    /// Keeps the log lines in memory, for the library tests that run without the program's logger.
    /// </summary>
    public class TestLogger : ILogger
    {
        public List<string> Lines { get; } = new List<string>();

        public string LogPath => System.IO.Path.GetTempPath();

        public void Info(string message, object obj) => Lines.Add(message + " " + obj);

        public void Info(string message) => Lines.Add(message);

        public void Warn(string message) => Lines.Add(message);

        public void Warn(string message, object obj) => Lines.Add(message + " " + obj);

        public void Warn(Exception exception, string message) => Lines.Add(message + " " + exception.Message);

        public void Error(string message) => Lines.Add(message);

        public void Error(Exception exception) => Lines.Add(exception.Message);

        public void Error(Exception exception, string message) => Lines.Add(message + " " + exception.Message);

        public void ChangeConfig(ILoggerConfig config)
        {
        }
    }
}
