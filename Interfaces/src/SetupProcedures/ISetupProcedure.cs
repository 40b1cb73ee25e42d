using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interfaces.Core;

namespace Interfaces.SetupProcedures
{
    /// <summary>
    /// Base interface for setup procedures
    /// </summary>
    public interface ISetupProcedure
    {
        /// <summary>
        /// This method wraps Try( Setup() )
        /// </summary>
        /// <param name="progress">setup progress supplier</param>
        Task<ISetupResult> RunSetup(IProgress<int> progress);
    }

    /// <summary>
    /// Used for setup results returned by setup procedures
    /// </summary>
    public interface ISetupResult
    {
        /// <summary>
        /// Can be true while Errors still holds warnings.
        /// </summary>
        bool IsSuccessful { get; }

        /// <summary>
        /// Decides whether the finish step offers a restart.
        /// </summary>
        bool NeedReboot { get; }

        /// <summary>
        /// Collection of non-fatal errors which occurred during setup
        /// </summary>
        /// <remarks>Warning codes or these which have already been handled can be used also here</remarks>
        IEnumerable<InternalErrorCode> Errors { get; }
    }
}
