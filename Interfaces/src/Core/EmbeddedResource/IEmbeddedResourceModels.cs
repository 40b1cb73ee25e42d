/*
 * Describes named embedded resources and an extractor that writes one to a file, sync or async,
 * reads one by name into a string, and lists the available resource names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Interfaces.Core.EmbeddedResource
{
    public interface IEmbeddedResource
    {
        string Name { get; }
    }

    public interface IEmbeddedResourceExtractor
    {
        void ExtractToFile(IEmbeddedResource resource, string filePath);

        Task ExtractToFileAsync(IEmbeddedResource resource, string filePath);

        Task<string> ExtractToString(string resourceName);

        IEnumerable<string> GetEnumerableResources();
    }
}
