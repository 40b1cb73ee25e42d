namespace Interfaces.Core.SystemApi
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Specifies available value kind of Windows registry key.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1649",
        Justification = "File name should match first type name")]
    public enum RegistryApiValueKind
    {
        /// <summary>
        /// Represents a null-terminated string value.
        /// </summary>
        String = 1,

        /// <summary>
        /// Represents a 32-bit integer value.
        /// </summary>
        DWord = 4
    }
}
