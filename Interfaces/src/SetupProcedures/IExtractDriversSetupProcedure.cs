namespace Interfaces.SetupProcedures
{
    /// <summary>
    /// Specific for drivers extraction
    /// </summary>
    public interface IExtractDriversSetupProcedure : ISetupProcedure
    {
        /// <summary>
        /// Gets/sets destination directory
        /// </summary>
        string DestinationRootDirectory { get; set; }
    }
}
