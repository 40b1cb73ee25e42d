using System.Threading.Tasks;

namespace Interfaces.Core.Inf
{
    public interface IInfParser
    {
        /// <summary>
        /// Takes lines already read; filePath fills Path and locates related files.
        /// </summary>
        IInfDocument Parse(string[] text, string filePath);

        IInfDocument Parse(string filePath);

        Task<IInfDocument> ParseAsync(string[] text, string filePath);

        Task<IInfDocument> ParseAsync(string filePath);
    }
}
