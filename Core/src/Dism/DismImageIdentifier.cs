/*
 * Chooses whether an image is identified by its index or by its name.
 */
namespace Core.Dism
{
    internal enum DismImageIdentifier
    {
        ImageIndex = 0,
        ImageName = 1
    }
}
