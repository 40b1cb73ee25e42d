/*
 * Defines the exception for UEFI failures as a SetupException subtype, so handlers for
 * SetupException also catch it.
 */
using Interfaces.Core;
using System;
using System.Runtime.Serialization;

namespace Core.Uefi
{
    /// <summary>
    /// There is no parameterless constructor, so each instance is built with an error code and a
    /// message.
    /// </summary>
    [Serializable]
    public class UefiManagerException : SetupException
    {
        public UefiManagerException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        public UefiManagerException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }

        protected UefiManagerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
