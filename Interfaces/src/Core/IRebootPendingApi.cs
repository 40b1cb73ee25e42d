/*
 * Exposes a settable flag telling whether a system reboot is pending.
 */
namespace Interfaces.Core
{
    public interface IRebootPendingApi
    {
        bool IsRebootPending { get; set; }
    }
}
