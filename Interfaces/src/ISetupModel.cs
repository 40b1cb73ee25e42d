using System.Threading.Tasks;
using Interfaces.SetupProcedures;

namespace Interfaces
{
    public interface ISetupModel
    {
        /// <summary>
        /// Event occurring when the progress of setup is changed
        /// </summary>
        event System.EventHandler<int> ProgressChanged;

        /// <summary>
        /// Performs asynchronous check if platform meets minimal version requirements for the setup
        /// </summary>
        Task<bool> IsMinimalVersionConditionMet(ISetupConfig config);

        /// <summary>
        /// Performs the setup.
        /// </summary>
        Task<ISetupResult> RunSetup(ISetupConfig config);
    }
}
