/*
 * Exception raised when an InfDocument property is read before its content is set, carrying an
 * InternalErrorCode through SetupException; its three constructors only forward to the base, the
 * protected one taking serialization data.
 */
namespace Core.Inf
{
    using System;
    using System.Runtime.Serialization;
    using Interfaces.Core;

    public class InfDocumentException : SetupException
    {
        public InfDocumentException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        public InfDocumentException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }

        protected InfDocumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
