/*
 * A sequential, 4-byte packed, Unicode structure holding a mounted image's path, file, index, mode
 * and status.
 */
namespace Core.Dism
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct DismMountedImageInfo
    {
        public string MountPath;
        public string ImageFilePath;
        public uint ImageIndex;
        public DismMountMode MountMode;
        public DismMountStatus MountStatus;
    }
}
