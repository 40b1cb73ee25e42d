/*
 * Parses an INF into a supplied IInfDocument, either from a file path or from already-read lines
 * plus path, each sync or async.
 */
using System.Threading.Tasks;

namespace Interfaces.Core.Inf
{
    public interface IInfParser
    {
        IInfDocument Parse(string[] text, string filePath, IInfDocument doc);

        IInfDocument Parse(string filePath, IInfDocument doc);

        Task<IInfDocument> ParseAsync(string[] text, string filePath, IInfDocument doc);

        Task<IInfDocument> ParseAsync(string filePath, IInfDocument doc);
    }
}
