/*
 * Holds a run's outcome as built by the setup procedures and by Main's own failure path.
 */
using System.Collections.Generic;
using System.Linq;
using Interfaces.Core;
using Interfaces.SetupProcedures;

namespace SetupRST.SetupProcedures
{
    /// <inheritdoc cref="ISetupResult"/>
    public class SetupResult : ISetupResult
    {
        public SetupResult(bool isSuccessful, bool needReboot, IEnumerable<InternalErrorCode> errors)
        {
            IsSuccessful = isSuccessful;
            NeedReboot = needReboot;
            // ToList copies the codes at construction, so a lazy sequence is enumerated once and
            // later changes to a passed list are not seen.
            Errors = errors.ToList();
        }

        /// <inheritdoc/>
        public bool IsSuccessful { get; }

        /// <inheritdoc/>
        public bool NeedReboot { get; }

        /// <inheritdoc/>
        public IEnumerable<InternalErrorCode> Errors { get; }
    }
}
