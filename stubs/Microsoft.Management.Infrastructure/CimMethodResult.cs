// Stand-in for Microsoft.Management.Infrastructure: the return value of InvokeMethod.
namespace Microsoft.Management.Infrastructure
{
    public sealed class CimMethodResult
    {
        internal CimMethodResult(uint returnValue)
        {
            ReturnValue = new CimMethodReturnValue(returnValue);
        }

        public CimMethodReturnValue ReturnValue { get; }
    }
}
