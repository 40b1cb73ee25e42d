/*
 * Loads license text asynchronously and exposes it as a string.
 */
using System.Threading.Tasks;

namespace Interfaces
{
    public interface ILicenseLoader
    {
        string LicenseContent { get; }
        Task LoadLicenseAsync();
    }
}
