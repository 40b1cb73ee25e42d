/*
 * The two controller modes that IHardwareChecker.GetSataControllerMode can report.
 */
namespace Interfaces.Core.Hardware
{
    public enum SataControllerMode
    {
        Ahci,
        Raid
    }
}
