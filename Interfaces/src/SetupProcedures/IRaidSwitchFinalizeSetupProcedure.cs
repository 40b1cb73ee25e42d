/*
 * Extends ISetupProcedure with the return code of the safe-mode run and the temporary directory
 * that run used.
 */
using Interfaces.Core;
using Interfaces.Core.SystemApi;

namespace Interfaces.SetupProcedures
{
    public interface IRaidSwitchFinalizeSetupProcedure : ISetupProcedure
    {
        WindowsError      SafeModeReturnCode  { get; set; }
        ISecureDirectory  SafeModeTmpDirectory { get; set; }
    }
}
