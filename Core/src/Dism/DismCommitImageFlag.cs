/*
 * Says whether image changes are committed or discarded, stored as a uint.
 */
namespace Core.Dism
{
    internal enum DismCommitImageFlag : uint
    {
        Commit = 0,
        Discard = 0x00000001
    }
}
