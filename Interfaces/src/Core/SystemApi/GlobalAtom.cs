/*
 * Immutable pair of a 16-bit atom ID and its name, returned by IGlobalAtomApi lookups and
 * creation; both values are fixed at construction.
 */
using System.Diagnostics.CodeAnalysis;

namespace Interfaces.Core.SystemApi
{
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402",
        Justification = "One class per file should be used where possible.")]
    public class GlobalAtom
    {
        public GlobalAtom(ushort atomId, string name)
        {
            Id = atomId;
            Name = name;
        }

        public ushort Id { get; }
        public string Name { get; }
    }
}
