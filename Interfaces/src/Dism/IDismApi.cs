using System;

namespace Interfaces.Dism
{
    public enum DismLogLevel
    {
        LogErrors = 0,
        LogErrorsWarnings,
        LogErrorsWarningsInfo
    }

    /// <summary>
    /// current and total come from the DISM API; total may be zero before work starts.
    /// </summary>
    public delegate void DismProgressCallback(UInt32 current, UInt32 total, IntPtr userData);

    /// <summary>
    /// Provides set of Dism API methods
    /// </summary>
    public interface IDismApi
    {
        /// <summary>
        /// Dim driver into mounted WIM
        /// </summary>
        void AddDriver(IDismSession session, string driverPath, bool forceUnsigned);

        void CloseSession(IDismSession session);

        /// <summary>
        /// Initializes the COM object that enables you to use DISM API functions.
        /// </summary>
        void Initialize(DismLogLevel logLevel, string logFilePath);

        /// <summary>
        /// imageIndex picks one image inside a multi-image WIM.
        /// </summary>
        void MountImage(string imageFilePath, string mountPath, uint imageIndex, DismProgressCallback progressCallback);

        /// <summary>
        /// Open Dism session
        /// </summary>
        IDismSession OpenSession(string mountPath);

        /// <summary>
        /// commitChanges=false throws away the driver changes, so only pass true once AddDriver has
        /// worked.
        /// </summary>
        void UnmountImage(string mountPath, bool commitChanges);

        void UnmountImage(string mountPath, bool commitChanges, DismProgressCallback progressCallback);
    }
}
