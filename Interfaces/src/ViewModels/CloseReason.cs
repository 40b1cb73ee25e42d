/*
 * Describes how closing a step is handled; the defaults are the CLOSE_APP_PROMPT key,
 * INSTALL_USEREXIT (1602) as return code, and prompting enabled.
 */
using Interfaces.Core.SystemApi;

namespace Interfaces.ViewModels
{
    public class CloseReason
    {
        public string CloseInformationKey { get; set; } = "CLOSE_APP_PROMPT";
        public WindowsError CloseRetCode { get; set; } = WindowsError.INSTALL_USEREXIT;
        public bool ShouldPromptOpened { get; set; } = true;
    }
}
