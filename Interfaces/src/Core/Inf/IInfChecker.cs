using System.Threading.Tasks;

namespace Interfaces.Core.Inf
{
    public interface IInfChecker
    {
        /// <summary>
        /// Check asynchronously if specified <see cref="IInfDocument"/>
        /// is compatible with the hardware configuration and platforn configuration
        /// </summary>
        /// <param name="document">Inf document to check</param>
        Task<bool> CanBeInstalledAsync(IInfDocument document);

        /// <summary>
        /// Check if specified <see cref="IInfDocument"/>
        /// is compatible with the hardware configuration and platforn configuration
        /// </summary>
        /// <param name="document">Inf document to check</param>
        bool CanBeInstalled(IInfDocument document);
    }
}
