/*
 * Declares one boolean query about whether the pinning service is running.
 */
namespace Interfaces.Core.SystemApi
{
    public interface IServiceApi
    {
        bool IsPinningServiceRunning();
    }
}
