/*
 * Parses an INF file's lines into an IInfDocument. The text is split into sections keyed by header
 * name. The first Manufacturer line names the models section and carries the target OS decoration,
 * the models section yields device IDs, and the Version section yields the DriverVer date and
 * version, Class, optional ExtensionId and CatalogFile. An optional SourceDisksFiles.amd64 section
 * lists driver files, which, like the catalog, are resolved against the INF's directory. A missing
 * or malformed required piece throws InfParserException with its own InternalErrorCode, and
 * InitDocument is reached only after all of them parse. The async methods run the synchronous
 * parse on the thread pool.
 */
namespace Core.Inf
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Interfaces.Core;
    using Interfaces.Core.Inf;
    using Interfaces.Core.SystemApi;
    using SetupRST.Tools;

    public class InfParser : IInfParser
    {
        private const string DateFormat = "MM/dd/yyyy";

        /// <summary>
        /// Takes the first token after the first comma on a models line, so %Dev% = Inst,
        /// PCI\VEN_1&amp;DEV_2, OTHER yields PCI\VEN_1&amp;DEV_2 and later IDs on that line are
        /// dropped; a line without a comma gives nothing.
        /// </summary>
        private const string DeviceIdPattern = @"\S*\s*=\s*[^,]*,\s*([^\s,]*)";

        private const string DriverVerRegexPattern = @"\s*DriverVer\s*=\s*([^\s,]+)\s*,\s*(\S+)";

        private const string DriverVersionEntryName = "DriverVer";

        private const string ManufacturerSectionName = "Manufacturer";

        /// <summary>
        /// The greedy .* runs to the last '=' on the line, then the name stops at whitespace or a
        /// comma: %Mfg% = Models, NTamd64 gives Models.
        /// </summary>
        private const string ModelsSectionNameRegexPattern = @".*=\s*([^\s,]+)\s*";

        /// <summary>
        /// A header must fill the whole line: leading spaces, spaces inside the brackets or a
        /// trailing comment stop it being recognised, and the line is then kept as section content.
        /// </summary>
        private const string SectionRegexPattern = @"^\[(\S*)\]\s*$";

        private const string VersionSectionName = "Version";

        /// <summary>
        /// Looked up with TryGetSection, so a decorated name starting with SourceDisksFiles.amd64.
        /// also matches; no other architecture's file list is read.
        /// </summary>
        private const string SourceDiskFilesSectionName = "SourceDisksFiles.amd64";

        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Turns the Manufacturer line's decoration, or nt when there is none, into the document's
        /// target OS version.
        /// </summary>
        private readonly Func<string, IInfTargetOsVersion> _targetOsVersionFactory;

        public InfParser(IFileSystem fileSystem, Func<string, IInfTargetOsVersion> targetOsVersionFactory)
        {
            _fileSystem = fileSystem;
            _targetOsVersionFactory = targetOsVersionFactory;
        }

        public IInfDocument Parse(string filePath, IInfDocument doc)
        {
            string[] text;
            try
            {
                // Any read failure, such as a missing file or denied access, is rethrown as
                // InfParserException with InfParser_ReadingFileFailed and the original as inner
                // exception.
                text = _fileSystem.File.ReadAllLines(filePath);
            }
            catch (Exception ex)
            {
                throw new InfParserException(
                    InternalErrorCode.InfParser_ReadingFileFailed, "Reading the " + filePath + " file failed.", ex);
            }

            return this.Parse(text, filePath, doc);
        }

        public IInfDocument Parse(string[] text, string filePath, IInfDocument doc)
        {
            // Whitespace-only text counts as empty, so a file of blank lines fails with
            // InfParser_TextToParseNullOrEmpty.
            if (text.IsNull() || !text.Any(l => !string.IsNullOrEmpty(l) && !string.IsNullOrWhiteSpace(l)))
            {
                throw new InfParserException(
                    InternalErrorCode.InfParser_TextToParseNullOrEmpty,
                    "Text to parse is null or empty",
                    new ArgumentNullException("text"));
            }

            if (filePath.IsNull())
            {
                throw new InfParserException(InternalErrorCode.InfParser_ArgumentIsNull, "Provided inf file path is null.");
            }

            if (doc.IsNull())
            {
                throw new InfParserException(
                    InternalErrorCode.InfParser_ArgumentIsNull, "Inf document object to be parsed is null.");
            }

            // GetSection throws InfParser_SectionNotFound when there is no Manufacturer section;
            // an empty one leaves the line null, which ParseModelsSectionName rejects before
            // ParseTargetVersion ever splits it.
            var infSections = this.ParseInfSections(text);
            var manufacturerSectionLine = this.GetSection(infSections, ManufacturerSectionName)?.FirstOrDefault();
            var modelsSectionName = this.ParseModelsSectionName(manufacturerSectionLine);
            var targetVersion = this.ParseTargetVersion(manufacturerSectionLine);
            // If the Manufacturer line has no '=', the name is empty and TryGetSection throws
            // InfParser_SectionNameNullOrEmpty rather than InfParser_SectionNotFound.
            var modelsSectionLines = this.GetSection(infSections, modelsSectionName);
            var versionSectionLines = this.GetSection(infSections, VersionSectionName);
            var infDir = _fileSystem.Path.GetDirectoryName(filePath);

            // The SourceDisksFiles section is optional; without it the document gets an empty
            // driver file list.
            var sourceDiskFilesLines = Enumerable.Empty<string>();
            var driverFilesPaths = Enumerable.Empty<string>();
            if (this.TryGetSection(infSections, SourceDiskFilesSectionName, out sourceDiskFilesLines))
            {
                driverFilesPaths = this.ParseDriverFiles(sourceDiskFilesLines, infDir);
            }

            // Case-sensitive substring test picking the first Version line that contains
            // DriverVer; null when none, which both DriverVer parsers turn into
            // InfParser_DriverVersionLineNullOrEmpty.
            var driverVerLine = versionSectionLines.FirstOrDefault(l => l.Contains(DriverVersionEntryName));
            // Arguments are evaluated left to right, so the first failing parse decides the error
            // code, and doc is left untouched when any of them throws.
            doc.InitDocument(
                this.ParseDeviceIdsList(modelsSectionLines),
                this.ParseDriverVersion(driverVerLine),
                this.ParseDriverDate(driverVerLine),
                this.ParseClassName(versionSectionLines),
                this.ParseExtensionId(versionSectionLines),
                filePath,
                driverFilesPaths,
                this.ParseCatFile(versionSectionLines, infDir),
                targetVersion);

            return doc;
        }

        public async Task<IInfDocument> ParseAsync(string[] text, string filePath, IInfDocument doc)
        {
            // Exceptions from the synchronous parse surface when the returned task is awaited.
            return await Task.Run(() => this.Parse(text, filePath, doc));
        }

        public async Task<IInfDocument> ParseAsync(string filePath, IInfDocument doc)
        {
            return await Task.Run(() => this.Parse(filePath, doc));
        }

        /// <summary>
        /// Required-section form of TryGetSection: absence becomes InfParser_SectionNotFound.
        /// </summary>
        private IEnumerable<string> GetSection(
            IDictionary<string, IEnumerable<string>> infSections, string sectionName)
        {
            IEnumerable<string> result;
            if (!this.TryGetSection(infSections, sectionName, out result))
            {
                throw new InfParserException(InternalErrorCode.InfParser_SectionNotFound, "Section " + sectionName + " not found");
            }

            return result;
        }

        private bool TryGetSection(
            IDictionary<string, IEnumerable<string>> infSections,
            string sectionName,
            out IEnumerable<string> sectionLines)
        {
            sectionLines = null;
            if (string.IsNullOrEmpty(sectionName))
            {
                throw new InfParserException(
                    InternalErrorCode.InfParser_SectionNameNullOrEmpty,
                    "Section name is null or empty",
                    new ArgumentNullException("sectionName"));
            }

            // Matches the exact name or a dot-decorated one: for Models, both [models] and
            // [Models.NTamd64] qualify, and the first matching dictionary entry is taken.
            var sectionKey = infSections
                .FirstOrDefault(p => p.Key.Equals(sectionName, StringComparison.CurrentCultureIgnoreCase)
                                     || p.Key.StartsWith(
                                         sectionName + ".", StringComparison.InvariantCultureIgnoreCase)).Key;
            // With no match FirstOrDefault returns the default pair, whose Key is null.
            if (sectionKey.IsNull())
            {
                return false;
            }

            sectionLines = infSections[sectionKey];
            return true;
        }

        private IEnumerable<string> ParseDeviceIdsList(IEnumerable<string> modelsSectionLines)
        {
            List<string> result = new List<string>();
            foreach (var line in modelsSectionLines)
            {
                // Lines the pattern does not match are skipped, so a models section with no usable
                // lines yields an empty list rather than an error.
                var match = Regex.Match(line, DeviceIdPattern, RegexOptions.Singleline);
                if (match.Success)
                {
                    var key = match.Groups[1];
                    result.Add(key.Value);
                }
            }

            return result;
        }

        private DateTime ParseDriverDate(string driverVerLine)
        {
            if (string.IsNullOrEmpty(driverVerLine))
            {
                throw new InfParserException(
                    InternalErrorCode.InfParser_DriverVersionLineNullOrEmpty,
                    "Driver version line is null or empty",
                    new ArgumentNullException("driverVerLine"));
            }

            var match = Regex.Match(driverVerLine, DriverVerRegexPattern);
            if (match.Success)
            {
                try
                {
                    // The date must be exactly two-digit month and day, e.g. "7/15/2020" fails
                    // with InfParser_DriverVersionDateParseFailed.
                    return DateTime.ParseExact(
                        match.Groups[1].Value, DateFormat, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    throw new InfParserException(
                        InternalErrorCode.InfParser_DriverVersionDateParseFailed, "Driver version date parse failed!", ex);
                }
            }

            // Reached when the line contains DriverVer but lacks the date-comma-version shape.
            throw new InfParserException(InternalErrorCode.InfParser_DriverVersionDateParseFailed, "Driver version date parse failed!");
        }

        private Version ParseDriverVersion(string driverVerLine)
        {
            if (string.IsNullOrEmpty(driverVerLine))
            {
                throw new InfParserException(
                    InternalErrorCode.InfParser_DriverVersionLineNullOrEmpty,
                    "Driver version line is null or empty",
                    new ArgumentNullException("driverVerLine"));
            }

            var match = Regex.Match(driverVerLine, DriverVerRegexPattern);
            if (match.Success)
            {
                try
                {
                    // Version.Parse needs two to four numeric parts; a fifth part or text throws
                    // InfParser_DriverVersionParseFailed.
                    return Version.Parse(match.Groups[2].Value);
                }
                catch (Exception ex)
                {
                    throw new InfParserException(
                        InternalErrorCode.InfParser_DriverVersionParseFailed, "Driver version parse failed!", ex);
                }
            }

            throw new InfParserException(InternalErrorCode.InfParser_DriverVersionParseFailed, "Driver version parse failed!");
        }

        private string ParseClassName(IEnumerable<string> versionLines)
        {
            // Anchored so only a Class key matches: in a ClassGuid line the text after class is
            // not '=', so it is passed over; a trailing ';' comment is allowed, but a value
            // containing a space fails the whole line.
            var classNameRegEx = new Regex(
                @"^\s*class\s*=\s*(?<ClassGroup>[^; \t\n]+)\s*(;.*)?$",
                RegexOptions.IgnoreCase);
            foreach (var line in versionLines)
            {
                var match = classNameRegEx.Match(line);
                if (match.Success)
                {
                    return match.Groups["ClassGroup"].Value;
                }
            }

            throw new InfParserException(
                InternalErrorCode.InfParser_DeviceClassEntryNotFound, "Failed to match device class entry in Version section");
        }

        private Guid? ParseExtensionId(IEnumerable<string> versionLines)
        {
            var classExtensionIdRegex = new Regex(
                @"^\s*ExtensionId\s*=\s*(?<ExtIdGroup>[^; \t\n]+)\s*(;.*)?$",
                RegexOptions.IgnoreCase);
            foreach (var line in versionLines)
            {
                var match = classExtensionIdRegex.Match(line);
                if (match.Success)
                {
                    // new Guid accepts the usual formats with or without braces; a malformed value
                    // throws FormatException, which is not wrapped in InfParserException.
                    return new Guid(match.Groups["ExtIdGroup"].Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Groups lines by the most recent header: lines before any header go under the empty key,
        /// blank lines and lines starting with ';' in the first column are dropped, and a header
        /// repeated in the file makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private IDictionary<string, IEnumerable<string>> ParseInfSections(string[] text)
        {
            Dictionary<string, IEnumerable<string>> result = new Dictionary<string, IEnumerable<string>>();

            var currentSectionKey = string.Empty;
            List<string> sectionLines = new List<string>();
            foreach (var line in text)
            {
                var match = Regex.Match(line, SectionRegexPattern, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    // Skips the leading unnamed block when it is empty, so a file that opens with
                    // a header has no empty key; a named section is stored even with no lines.
                    if (!string.IsNullOrEmpty(currentSectionKey) || sectionLines.Any())
                    {
                        result.Add(currentSectionKey, new List<string>(sectionLines));
                        sectionLines.Clear();
                    }

                    currentSectionKey = match.Groups[1].Value;
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith(";"))
                {
                    sectionLines.Add(line);
                }
            }

            // Flushes the last section, which the loop never stores; a file without any header
            // ends up entirely under the empty key.
            result.Add(currentSectionKey, new List<string>(sectionLines));
            return result;
        }

        private string ParseModelsSectionName(string manufacturerSectionLine)
        {
            if (string.IsNullOrEmpty(manufacturerSectionLine))
            {
                throw new InfParserException(
                    InternalErrorCode.InfParser_ManufacturerSectionLineNullOrEmpty,
                    "Manufacturer section line is null or empty",
                    new ArgumentNullException("manufacturerSectionLine"));
            }

            var match = Regex.Match(
                manufacturerSectionLine, ModelsSectionNameRegexPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var result = string.Empty;
            if (match.Success)
            {
                result = match.Groups[1].Value;
            }

            return result;
        }

        private IInfTargetOsVersion ParseTargetVersion(string manufacturerSectionLine)
        {
            // Splitting %Mfg% = Models,NTamd64 on ',' and '=' gives three items, and the trimmed
            // third, NTamd64, goes to the factory; further decorations are ignored.
            var items = manufacturerSectionLine.Split(new[] { ',', '=' }, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length > 2)
            {
                return _targetOsVersionFactory(items[2].Trim());
            }

            return _targetOsVersionFactory("nt");
        }

        private IEnumerable<string> ParseDriverFiles(IEnumerable<string> sourceDiskFilesLines, string infDir)
        {
            var result = new List<string>();
            if (sourceDiskFilesLines.IsNull())
            {
                return result;
            }

            // The file name is the non-space run before '=', the disk ID the token after it:
            // drv.sys = 1,, yields drv.sys, which is then joined to the INF directory.
            var driverFileRegex = new Regex(@"^\s*(?<fileName>\S+)\s*=\s*(?<diskId>[^\s,]+)");
            foreach (var line in sourceDiskFilesLines)
            {
                var match = driverFileRegex.Match(line);
                if (match.Success)
                {
                    // Path here is System.IO.Path, not the injected file system's; a rooted file
                    // name replaces infDir in the combination.
                    result.Add(Path.Combine(infDir, match.Groups["fileName"].Value));
                }
            }

            return result;
        }

        private string ParseCatFile(IEnumerable<string> versionLines, string infDir)
        {
            // Unanchored and case-sensitive; the name runs to the first space, and a decorated key
            // such as CatalogFile.NTamd64 does not match because '=' must follow CatalogFile after
            // optional spaces.
            var catFileRegEx = new Regex(@"\s*CatalogFile\s*=\s*(?<catFileName>\S+)\s*");
            foreach (var line in versionLines)
            {
                var match = catFileRegEx.Match(line);
                if (match.Success)
                {
                    var catFileName = match.Groups["catFileName"].Value;
                    return Path.Combine(infDir, catFileName);
                }
            }

            throw new InfParserException(
                InternalErrorCode.InfParser_CatalogFileEntryNotFound, "Could not parse catalog file entry.");
        }
    }
}
