namespace Core.DriverInjection
{
    using System;
    using System.Runtime.Serialization;
    using Interfaces.Core;

    /// <summary>
    /// Exception thrown when driver injection fails.
    /// </summary>
    [Serializable]
    public class DriverInjectorException : SetupException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriverInjectorException"/> class.
        /// </summary>
        /// <param name="internalErrorCode">Internal code.</param>
        /// <param name="message">Exception error message.</param>
        public DriverInjectorException(InternalErrorCode internalErrorCode, string message)
            : base(internalErrorCode, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverInjectorException"/> class.
        /// </summary>
        /// <param name="internalErrorCode">Internal code.</param>
        /// <param name="message">Exception error message.</param>
        /// <param name="innerException">Inner exception.</param>
        public DriverInjectorException(InternalErrorCode internalErrorCode, string message, Exception innerException)
            : base(internalErrorCode, message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverInjectorException"/> class.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected DriverInjectorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
