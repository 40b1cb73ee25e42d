// Stand-in for Microsoft.Management.Infrastructure: the parameter types and flags that the setup passes.
using System;

namespace Microsoft.Management.Infrastructure
{
    public enum CimType
    {
        Boolean,
        UInt32,
        SInt32,
        String,
    }

    [Flags]
    public enum CimFlags : long
    {
        None = 0,
        In = 0x20000000,
    }
}
