/*
 * Lists two style choices; Default is zero, HighContrast one.
 */
namespace SetupLanbero
{
    public enum StyleEnum
    {
        Default = 0,
        HighContrast,
    }
}
