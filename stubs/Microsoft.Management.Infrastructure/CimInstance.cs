// Stand-in for Microsoft.Management.Infrastructure: one instance is one file of lines "Name:type=value", the types being
// string, string[] (one line per item), char, bool, uint16, uint32, uint64 and sint32.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Management.Infrastructure.Generic;

namespace Microsoft.Management.Infrastructure
{
    /// <summary>
    /// Unlike the real CimInstance, which carries values delivered by a CIM server, this one reads
    /// its values from a text file once, when it is built, so a later change to that file is seen
    /// only by a new instance.
    /// </summary>
    public sealed class CimInstance
    {
        internal CimInstance(string className, string filePath)
        {
            ClassName = className;
            FilePath = filePath;
            var properties = new List<CimProperty>();
            foreach (var line in File.ReadAllLines(filePath))
            {
                var colon = line.IndexOf(':');
                var equals = line.IndexOf('=');
                if (colon < 1 || equals < colon)
                {
                    continue;
                }

                var name = line.Substring(0, colon);
                var type = line.Substring(colon + 1, equals - colon - 1);
                var text = line.Substring(equals + 1);
                var existing = properties.FirstOrDefault(p => p.Name == name);
                if (type == "string[]")
                {
                    var items = (existing?.Value as string[]) ?? new string[0];
                    properties.Remove(existing);
                    properties.Add(new CimProperty(name, type, items.Concat(new[] { text }).ToArray()));
                }
                else
                {
                    properties.Add(new CimProperty(name, type, Parse(type, text)));
                }
            }

            CimInstanceProperties = new CimKeyedCollection<CimProperty>(properties);
        }

        public CimKeyedCollection<CimProperty> CimInstanceProperties { get; }

        internal string ClassName { get; }

        internal string FilePath { get; }

        /// <summary>
        /// Sets a property (null removes it) and writes the instance back to its file.
        /// </summary>
        internal void Set(string name, string type, object value)
        {
            var properties = CimInstanceProperties.Where(p => p.Name != name).ToList();
            if (value != null)
            {
                properties.Add(new CimProperty(name, type, value));
            }

            File.WriteAllLines(FilePath, properties.SelectMany(p =>
                (p.Value as string[] ?? new[] { Format(p.Value) }).Select(v => $"{p.Name}:{p.TypeName}={v}")));
        }

        private static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value);

        private static object Parse(string type, string text)
        {
            switch (type)
            {
                case "string": return text;
                case "char": return text.Length > 0 ? text[0] : '\0';
                case "bool": return bool.Parse(text);
                case "uint16": return ushort.Parse(text);
                case "uint32": return uint.Parse(text);
                case "uint64": return ulong.Parse(text);
                case "sint32": return int.Parse(text);
                default: throw new CimException($"Unknown CIM type {type}");
            }
        }
    }
}
