// Stand-in for Microsoft.Management.Infrastructure: a failed CIM operation.
using System;

namespace Microsoft.Management.Infrastructure
{
    public class CimException : Exception
    {
        public CimException(string message)
            : base(message)
        {
        }
    }
}
