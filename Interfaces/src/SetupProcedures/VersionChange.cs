/*
 * Classifies how a setup run relates to the installed version.
 */
namespace Interfaces.SetupProcedures
{
    public enum VersionChange
    {
        Unknown,
        Upgrade,
        Downgrade,
        Clean,
        Reinstall
    }
}
