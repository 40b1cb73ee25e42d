using System;

namespace Core.Dism
{
    /// <summary>
    /// Thrown for DISM failures. The message always carries the HResult in hex.
    /// </summary>
    public class DismException: Exception
    {
        public DismException(string message):base(message) { }
        public DismException(string message, Exception innerException): base(message, innerException) { }
    }
}
