/*
 * Extends ISetupProcedure with flags for installing HSA and pinning, plus a native launcher path.
 */
namespace Interfaces.SetupProcedures
{
    public interface IRaidSwitchSetupProcedure : ISetupProcedure
    {
        bool   WillInstallHsa   { get; set; }
        bool   WillInstallPinning { get; set; }
        string NativeLauncherPath { get; set; }
    }
}
