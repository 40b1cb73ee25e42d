/*
 * Exception type thrown by the command-line options, the parser and the config rules; it passes an
 * InternalErrorCode to the SetupException base, and its protected constructor supports
 * deserialization, which the Serializable attribute needs.
 */
using System;
using Interfaces.Core;

namespace Core.CommandLine
{
    /// <summary>
    /// Exception thrown when parsing command line fails.
    /// </summary>
    [Serializable]
    public class CommandLineParserException : SetupException
    {
        public CommandLineParserException(InternalErrorCode internalErrorCode, string message) : base(internalErrorCode, message)
        {
        }

        public CommandLineParserException(InternalErrorCode internalErrorCode, string message, Exception innerException) : base(internalErrorCode, message, innerException)
        {
        }

        protected CommandLineParserException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
