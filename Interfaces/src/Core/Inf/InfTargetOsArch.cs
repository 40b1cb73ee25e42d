/*
 * CPU architectures an INF target OS entry can name, plus any.
 */
namespace Interfaces.Core.Inf
{
    public enum InfTargetOsArch
    {
        any,
        x86,
        ia64,
        amd64,
        arm,
        arm64
    }
}
