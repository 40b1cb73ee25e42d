/*
 * Defines the exception used for setup failures, carrying an InternalErrorCode next to the
 * message. Other components throw it, and UefiManagerException derives from it.
 */
using Interfaces.Core;
using System;
using System.Runtime.Serialization;

namespace Core
{
    [Serializable]
    public class SetupException : Exception
    {
        /// <summary>
        /// The code has a public setter, so it can be changed after the exception is built.
        /// </summary>
        public InternalErrorCode InternalErrorCode { get; set; }

        /// <summary>
        /// The parameterless form sets the code to Unknown.
        /// </summary>
        public SetupException()
        {
            InternalErrorCode = InternalErrorCode.Unknown;
        }

        public SetupException(InternalErrorCode internalErrorCode, string message)
            : base(message)
        {
            InternalErrorCode = internalErrorCode;
        }

        public SetupException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            InternalErrorCode = internalErrorCode;
        }

        /// <summary>
        /// Required for serialization. It restores only what the base Exception stores.
        /// </summary>
        protected SetupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
