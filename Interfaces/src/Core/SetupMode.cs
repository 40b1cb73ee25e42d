/*
 * Modes the setup can run in, selected through configuration.
 */
namespace Interfaces.Core
{
    public enum SetupMode
    {
        Help,
        VmdComponents,
        ExtractDrivers,
        Default,
        RaidSwitch,
        RaidSwitchSafeMode
    }
}
