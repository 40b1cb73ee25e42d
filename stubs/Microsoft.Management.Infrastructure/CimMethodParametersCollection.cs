// Stand-in for Microsoft.Management.Infrastructure: the input parameters of InvokeMethod.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Management.Infrastructure
{
    /// <summary>
    /// Only Add and enumeration exist here; the real collection also has Count and finds a
    /// parameter by name.
    /// </summary>
    public sealed class CimMethodParametersCollection : IEnumerable<CimMethodParameter>
    {
        private readonly List<CimMethodParameter> _parameters = new List<CimMethodParameter>();

        public void Add(CimMethodParameter parameter) => _parameters.Add(parameter);

        public IEnumerator<CimMethodParameter> GetEnumerator() => _parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
