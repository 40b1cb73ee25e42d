/*
 * Mount modes, where read-write is zero and read-only is one.
 */
namespace Core.Dism
{
    public enum DismMountMode
    {
        DismReadWrite = 0x00000000,
        DismReadOnly = 0x00000001
    }
}
