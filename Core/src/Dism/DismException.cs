using System;
using System.Runtime.Serialization;

namespace Core.Dism
{
    /// <summary>
    /// Dism expected exception.
    /// </summary>
    [Serializable]
    public class DismException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DismException"/> class.
        /// </summary>
        public DismException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DismException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public DismException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DismException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException">Inner exception which will be assigned to <see cref="Exception.InnerException"/>.</param>
        public DismException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DismException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected DismException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
