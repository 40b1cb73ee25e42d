namespace Interfaces.Core.SystemApi
{
    public interface ISystemRestartApi
    {
        /// <summary>
        /// Restarts the system.
        /// </summary>
        /// <returns>true if restart is called, false if process failed</returns>
        bool RestartSystem();
    }
}
