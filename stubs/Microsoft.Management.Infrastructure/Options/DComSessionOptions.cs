// Stand-in for Microsoft.Management.Infrastructure: session options (the stand-in answers at once, so Timeout is kept only).
using System;

namespace Microsoft.Management.Infrastructure.Options
{
    public class DComSessionOptions
    {
        public TimeSpan Timeout { get; set; }
    }
}
