/*
 * Status of a mounted image: ok, needs a remount, or invalid.
 */
namespace Core.Dism
{
    public enum DismMountStatus
    {
        Ok = 0x00000000,
        NeedsRemount = 0x00000001,
        Invalid = 0x00000002
    }
}
