/*
 * Option hidden from the public list (Public is false) that takes one path argument and stores it
 * as the launcher path. Validate resolves the argument, requires an existing file there and
 * requires a file-name part; SetConfig then copies the raw, unresolved string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.Core;
using Interfaces.Core.Config;
using Interfaces.Core.SystemApi;
using SetupRST.Tools;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// Option sets LauncherPath option.
    /// </summary>
    public class LauncherPathCommandLineOption : CommandLineOptionBase
    {
        private readonly IFileSystem _fileSystem;

        /// <inheritdoc/>
        public override IEnumerable<string> ParamsNames { get; } = new string[]
        {
            "path"
        };

        /// <inheritdoc/>
        public LauncherPathCommandLineOption(IFileSystem fileSystem)
        {
            // Checked once here because both Validate and path resolution depend on it.
            fileSystem.ThrowOnNull();
            _fileSystem = fileSystem;
        }

        /// <inheritdoc/>
        public override string FullName => "launcherpath";

        /// <inheritdoc/>
        public override int ParamsNumber => 1;

        /// <inheritdoc/>
        public override string Description => "Path to NativeLauncher";

        /// <inheritdoc/>
        public override bool Public => false;

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));
            parameters.ThrowOnNull(nameof(parameters));

            // Stored as typed, unlike ExtractDriversRootPath, so a relative argument stays
            // relative.
            config.NativeLauncherPath = parameters.Single();
        }

        /// <inheritdoc/>
        public override void Validate(IEnumerable<string> parameters)
        {
            parameters.ThrowOnNull(nameof(parameters));

            // The parser supplies exactly ParamsNumber items, so the first is the only one.
            var pathString = parameters.First();
            string path, filename;
            // Any error thrown while resolving is reported as InvalidPath with the original error
            // kept as the inner exception.
            try
            {
                path = _fileSystem.Path.GetFullPath(pathString);
                filename = _fileSystem.Path.GetFileName(pathString);
            }
            catch (Exception ex)
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, "Invalid path", ex);
            }

            // Existence is tested before the file-name check, so a missing file reports
            // InvalidPath even if it also has no file name.
            if (!_fileSystem.File.Exists(path))
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, "File does not exist");
            }

            // The file name comes from the raw argument; "C:\tools\" gives an empty name and fails
            // with NoFileNameInPath.
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_NoFileNameInPath, "No filename in path");
            }
        }
    }
}
