using System.Collections.Generic;
using Interfaces.Core;

namespace Interfaces
{
    /// <summary>
    /// Maps internal errors to user text and splits codes into fatal errors and user warnings.
    /// </summary>
    public interface IErrorCodesHandler
    {
        /// <summary>
        /// Translates exception to user friendly message
        /// </summary>
        string GetUserFriendlyMessage(System.Exception exception);

        /// <summary>
        /// Translates <see cref="InternalErrorCode"/> to user friendly message
        /// </summary>
        string GetUserFriendlyMessage(InternalErrorCode code);

        /// <summary>
        /// Gets data templates for warnings which have user friendly messages
        /// </summary>
        /// <param name="warnings">Warnings to use</param>
        /// <returns>Enumerable of path to data templates for given warning codes</returns>
        IEnumerable<string> GetFilteredWarningsDataTemplates(IEnumerable<InternalErrorCode> warnings);

        /// <summary>
        /// Gets fatal errors from given codes
        /// </summary>
        /// <param name="errors">Codes</param>
        /// <returns>Fatal error codes</returns>
        IEnumerable<InternalErrorCode> GetFatalErrors(IEnumerable<InternalErrorCode> errors);

        /// <summary>
        /// Gets warning codes from give codes translated to user resource keys
        /// </summary>
        /// <param name="errors">Codes to filter from</param>
        /// <returns>Warning codes related to user message</returns>
        IEnumerable<InternalErrorCode> GetWarningCodesForUser(IEnumerable<InternalErrorCode> errors);
    }
}
