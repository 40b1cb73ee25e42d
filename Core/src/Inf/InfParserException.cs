/*
 * Exception for INF parsing failures, carrying an InternalErrorCode through SetupException; it is
 * marked serializable and keeps the protected streaming constructor, so instances can be rebuilt
 * from serialized data.
 */
namespace Core.Inf
{
    using System;
    using System.Runtime.Serialization;
    using Interfaces.Core;

    [Serializable]
    public class InfParserException : SetupException
    {
        public InfParserException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        public InfParserException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }

        protected InfParserException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
