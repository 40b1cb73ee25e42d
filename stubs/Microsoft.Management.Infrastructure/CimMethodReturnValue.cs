// Stand-in for Microsoft.Management.Infrastructure: the value a CIM method returned.
namespace Microsoft.Management.Infrastructure
{
    public sealed class CimMethodReturnValue
    {
        internal CimMethodReturnValue(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
