/*
 * Mutable setup choices passed to the setup model and step view models: mode, scheduling flags and
 * extraction path.
 */
using Interfaces.Core;

namespace Interfaces
{
    public interface ISetupConfig
    {
        SetupMode ConfiguredMode { get; set; }
        bool IsUiInstallationScheduled { get; set; }
        bool IsBaseDriverInstallationScheduled { get; set; }
        string ExtractDriversRootPath { get; set; }
    }
}
