/*
 * Copies resources embedded in an assembly to new files or to a string, and lists the resource
 * names. The assembly is fixed at construction, defaulting to the entry assembly, and every read
 * goes through GetManifestResourceStream with the resource's name. File extraction has a
 * synchronous and an async form with the same checks, and failures while copying are rethrown as
 * EmbeddedResourceExtractorException with the original as inner exception.
 */
using Interfaces.Core;
using Interfaces.Core.EmbeddedResource;
using Interfaces.Logging;
using SetupRST.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Core.EmbeddedResources
{
    public class EmbeddedResourceExtractor : IEmbeddedResourceExtractor
    {
        private readonly ILogger _logger;
        private readonly Assembly _extractionAssembly;

        public EmbeddedResourceExtractor(ILogger logger, Assembly extractionAssembly = null)
        {
            _logger = logger;
            // Passing no assembly falls back to the entry assembly, which can itself be null; that
            // case is not checked here but in the file extraction methods.
            if (extractionAssembly.IsNull())
            {
                extractionAssembly = Assembly.GetEntryAssembly();
            }
            _extractionAssembly = extractionAssembly;
        }

        public void ExtractToFile(IEmbeddedResource resource, string filePath)
        {
            _logger.Info("Extracting embedded resource: " + resource.Name + " to " + filePath);

            // Checked before the try so this case raises the dedicated entry-assembly error code
            // instead of the generic extraction failure.
            if (_extractionAssembly == null)
            {
                _logger.Error("Assembly.GetEntryAssembly failed - result is null");
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_UnableToGetEntryAssembly, "Unable to get entry assembly.");
            }

            try
            {
                // A missing resource fails before the file is created, inside the try, and is
                // wrapped as an extraction error.
                using (var stream = _extractionAssembly.GetManifestResourceStream(resource.Name) ?? throw new FileNotFoundException(resource.Name))
                using (var fileStream = new FileStream(filePath, FileMode.CreateNew))
                {
                    // The file is opened with FileMode.CreateNew, so an existing file at filePath
                    // makes the open throw and the extraction fail instead of overwriting it.
                    stream.CopyTo(fileStream);
                }
            }
            catch(Exception ex)
            {
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed, 
                    "Extracting embedded resource: " + resource.Name + " to " + filePath + " failed.", 
                    ex);
            }
        }

        public async Task ExtractToFileAsync(IEmbeddedResource resource, string filePath)
        {
            _logger.Info("Extracting embedded resource: " + resource.Name + " to " + filePath);

            if (_extractionAssembly == null)
            {
                _logger.Error("Assembly.GetEntryAssembly failed - result is null");
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_UnableToGetEntryAssembly, "Unable to get entry assembly.");
            }

            try
            {
                using (var stream = _extractionAssembly.GetManifestResourceStream(resource.Name) ?? throw new FileNotFoundException(resource.Name))
                using (var fileStream = new FileStream(filePath, FileMode.CreateNew))
                {
                    // 81920 bytes is the default buffer size of CopyToAsync; apart from awaiting
                    // the copy, this path repeats ExtractToFile, including the CreateNew rule.
                    await stream.CopyToAsync(fileStream, 81920);
                }
            }
            catch (Exception ex)
            {
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed,
                    "Extracting embedded resource: " + resource.Name + " to " + filePath + " failed.",
                    ex);
            }
        }

        public async Task<string> ExtractToString(string resourceName)
        {
            try
            {
                // No null check here: a missing resource yields a null stream, the StreamReader
                // constructor throws, and the catch wraps it like any read failure; a null
                // assembly is likewise caught and wrapped.
                using (var stream = _extractionAssembly.GetManifestResourceStream(resourceName))
                using (var reader = new StreamReader(stream))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch (Exception ex)
            {
                throw new EmbeddedResourceExtractorException(InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed,
                    "Extracting embedded resource: " + resourceName + " to string in memory failed.",
                    ex);
            }
        }

        public IEnumerable<string> GetEnumerableResources()
        {
            // As an iterator, this body runs only when the result is first enumerated, so errors
            // from GetManifestResourceNames appear during enumeration, not at the call.
            var names = _extractionAssembly.GetManifestResourceNames();
            foreach (var name in names)
            {
                yield return name;
            }
        }
    }

    /// <summary>
    /// Carries an InternalErrorCode through SetupException; the protected constructor supports
    /// deserialization.
    /// </summary>
    [Serializable]
    public class EmbeddedResourceExtractorException : SetupException
    {
        public EmbeddedResourceExtractorException(InternalErrorCode internalErrorCode, string message) : base(internalErrorCode, message)
        {
        }

        public EmbeddedResourceExtractorException(InternalErrorCode internalErrorCode, string message, Exception innerException) : base(internalErrorCode, message, innerException)
        {
        }

        protected EmbeddedResourceExtractorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
