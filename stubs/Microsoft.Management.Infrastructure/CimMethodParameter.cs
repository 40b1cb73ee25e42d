// Stand-in for Microsoft.Management.Infrastructure: an input parameter of InvokeMethod.
namespace Microsoft.Management.Infrastructure
{
    public sealed class CimMethodParameter
    {
        private CimMethodParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }

        /// <summary>
        /// Type and flags are ignored here, whereas the real Create keeps them on the parameter as
        /// its CimType and Flags.
        /// </summary>
        public static CimMethodParameter Create(string name, object value, CimType type, CimFlags flags)
        {
            return new CimMethodParameter(name, value);
        }
    }
}
