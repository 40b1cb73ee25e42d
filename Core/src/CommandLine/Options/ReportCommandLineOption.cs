/*
 * Option, named "r" or "report", with one path argument that sets the log directory path. Validate
 * resolves the argument, requires its root directory to exist and requires the raw argument to end
 * in a name part; SetConfig stores the raw string as given.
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
    /// Option sets the log directory path.
    /// </summary>
    public class ReportCommandLineOption : CommandLineOptionBase
    {
        private readonly IFileSystem _fileSystem;

        /// <inheritdoc/>
        public override IEnumerable<string> ParamsNames { get; } = new string[]
        {
            "path"
        };

        /// <inheritdoc/>
        public ReportCommandLineOption(IFileSystem fileSystem)
        {
            // Kept for Validate, which resolves the path and checks its root through this
            // abstraction.
            fileSystem.ThrowOnNull();
            _fileSystem = fileSystem;
        }

        /// <inheritdoc/>
        public override string ShortName => "r";

        /// <inheritdoc/>
        public override string FullName => "report";

        /// <inheritdoc/>
        public override int ParamsNumber => 1;

        /// <inheritdoc/>
        public override string Description => "Changes the default log directory path.";

        /// <inheritdoc/>
        public override bool Public => true;

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));
            parameters.ThrowOnNull(nameof(parameters));

            // Single requires exactly one parameter; the value is not resolved, so a relative path
            // stays relative.
            config.LogDirPath = parameters.Single();
        }

        /// <inheritdoc/>
        public override void Validate(IEnumerable<string> parameters)
        {
            parameters.ThrowOnNull(nameof(parameters));

            var pathString = parameters.First();
            string path, filename, root;
            try
            {
                path = _fileSystem.Path.GetFullPath(pathString);
                filename = _fileSystem.Path.GetFileName(pathString);
                // The root comes from the resolved path, e.g. D:\ for D:\logs\run, so a relative
                // argument is checked against the current drive.
                root = _fileSystem.Path.GetPathRoot(path);
            }
            catch (Exception ex)
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, "Invalid path", ex);
            }

            // Only the root has to exist; intermediate folders such as D:\logs may be missing.
            if (!_fileSystem.Directory.Exists(root))
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, "Root path does not exist");
            }

            // An argument ending in a separator, such as "D:\logs\", has an empty name and fails
            // with NoFileNameInPath.
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_NoFileNameInPath, "No filename in path");
            }
        }
    }
}
