/*
 * Declares UEFI checks for the system type, the RST config variable and the boot-order position,
 * plus a read/write RstConfig property.
 */
namespace Interfaces.Core.Uefi
{
    public interface IUefiManager
    {
        bool CheckIfRstConfigVariablePresent();

        IRstConfig RstConfig { get; set; }

        bool CheckIfUefiBasedSystem();

        bool IsWindowsManagerAtBoot0();

        bool SetWindowsBootManagerAtBoot0();
    }
}
