/*
 * Describes an INF's target OS: architecture plus nullable build number, major and minor version,
 * product type and suite mask.
 */
namespace Interfaces.Core.Inf
{
    public interface IInfTargetOsVersion
    {
        InfTargetOsArch Architecture { get; }
        int? BuildNumber { get; }
        int? MajorVersion { get; }
        int? MinorVersion { get; }
        int? ProductType { get; }
        int? SuiteMask { get; }
    }
}
