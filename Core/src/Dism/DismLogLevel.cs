/*
 * Logging levels: errors only, then adding warnings, then adding info.
 */
namespace Core.Dism
{
    public enum DismLogLevel
    {
        LogErrors = 0,
        LogErrorsWarnings = 1,
        LogErrorsWarningsInfo = 2
    }
}
