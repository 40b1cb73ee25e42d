// Stand-in for Microsoft.Management.Infrastructure: a named, typed value of a CimInstance.
namespace Microsoft.Management.Infrastructure
{
    public class CimProperty
    {
        internal CimProperty(string name, string typeName, object value)
        {
            Name = name;
            TypeName = typeName;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }

        internal string TypeName { get; }
    }
}
