/*
 * Declares one boolean check for whether a discrete Ngsa is present.
 */
namespace Interfaces.Core.Hardware
{
    public interface IDiscreteNgsaChecker
    {
        bool IsDiscreteNgsaPresent();
    }
}
