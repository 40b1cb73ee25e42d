// Stand-in for Microsoft.Management.Infrastructure: the properties of a CimInstance, found by name without regard to case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Management.Infrastructure.Generic
{
    public sealed class CimKeyedCollection<T> : IEnumerable<T>
        where T : CimProperty
    {
        private readonly IList<T> _items;

        internal CimKeyedCollection(IList<T> items)
        {
            _items = items;
        }

        public T this[string name] => _items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
