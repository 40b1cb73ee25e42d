/*
 * Declares operations for switching to RAID mode. They cover checks of UEFI, the RST config
 * variable and boot-order state, setting the boot mode to Normal or Safe, and scheduling and
 * cleaning up a safe-mode installer and setup run.
 */
namespace Interfaces.Core.RaidSwitch
{
    public enum BootMode
    {
        Normal,
        Safe
    }

    public interface IRaidSwitch
    {
        bool IsUefiBasedSystem           { get; }
        bool IsRstConfigVariablePresent  { get; }
        bool IsWindowsManagerAtFirstBoot { get; }

        bool SetWindowsBootManagerAtBoot0();
        void SwitchModeToRaid();
        void CleanUpSwitchToRaidRequest();

        void SetBootMode(BootMode mode);
        void SetUpSafeModeInstaller(string safeModeDataPath, string setupPath);

        void CleanUpScheduledSafeModeInstaller();
        void CleanUpScheduledSetup();
    }
}
