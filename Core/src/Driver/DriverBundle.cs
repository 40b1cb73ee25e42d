/*
 * Describes one zipped driver package carried as an embedded resource, and records where it was
 * unpacked. Path starts empty, so IsExtracted stays false until a caller sets Path to a non-empty
 * folder.
 */
using Interfaces.Core.Driver;
using Interfaces.Core.EmbeddedResource;
using SetupRST.Tools;

namespace Core.Driver
{
    public class DriverBundle : IDriverBundle
    {
        public DriverBundle(string name, string zipName, IEmbeddedResource embeddedResource)
        {
            Name = name;
            ZipFileName = zipName;
            EmbeddedResource = embeddedResource;
            Path = string.Empty;
            // Fields are assigned before they are checked, so a null or empty name or zip name, or
            // a null resource, throws from the constructor.
            Name.ThrowOnNullOrEmpty(nameof(Name));
            ZipFileName.ThrowOnNullOrEmpty(nameof(ZipFileName));
            EmbeddedResource.ThrowOnNull(nameof(EmbeddedResource));
        }

        public IEmbeddedResource EmbeddedResource { get; }

        public string Name { get; set; }

        public string ZipFileName { get; set; }
        
        public string Path { get; set; }

        public bool IsExtracted => !string.IsNullOrEmpty(Path);
    }
}
