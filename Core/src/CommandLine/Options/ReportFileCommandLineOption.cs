/*
 * Handles a hidden option whose one value names the main log file. Parse first calls Validate with
 * the single value taken from the argument queue, then SetConfig, which stores the value unchanged
 * and marks that the switch was given. Validate resolves the full path and rejects a missing root,
 * an existing directory or a blank final name, each as a CommandLineParserException that Parse
 * collects with other errors.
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
    /// Option sets -reportFile option.
    /// </summary>
    public class ReportFileCommandLineOption : CommandLineOptionBase
    {
        /// <summary>
        /// Used only by Validate; SetConfig does not touch the file system.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <inheritdoc/>
        public override IEnumerable<string> ParamsNames { get; } = new string[]
        {
            "path"
        };

        /// <inheritdoc/>
        public ReportFileCommandLineOption(IFileSystem fileSystem)
        {
            fileSystem.ThrowOnNull();
            _fileSystem = fileSystem;
        }

        /// <inheritdoc/>
        public override string FullName => "reportfile";

        /// <inheritdoc/>
        public override int ParamsNumber => 1;

        /// <inheritdoc/>
        public override string Description => "Changes the default path and filename of main log file.";

        /// <inheritdoc/>
        public override bool Public => false;

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));
            parameters.ThrowOnNull(nameof(parameters));

            // Stored as given, not as the resolved full path.
            config.LogFilePath = parameters.Single();
            config.ReportFileSwitch = true;
        }

        /// <inheritdoc/>
        public override void Validate(IEnumerable<string> parameters)
        {
            parameters.ThrowOnNull(nameof(parameters));

            // GetParameters hands over exactly one value, because ParamsNumber is 1.
            var pathString = parameters.First();
            string path, filename, root;
            try
            {
                // A relative value resolves against the current directory, so "log.txt" is checked
                // as a full path under it.
                path = _fileSystem.Path.GetFullPath(pathString);
                // Taken from the raw value rather than the resolved path.
                filename = _fileSystem.Path.GetFileName(pathString);
                // Read from the resolved path, so a relative value still gives a root to check.
                root = _fileSystem.Path.GetPathRoot(path);
            }
            catch (Exception ex)
            {
                // Any error while resolving becomes CommandLineParser_InvalidPath, with the
                // original error kept as the cause.
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, "Invalid path", ex);
            }

            // Only the root must exist; missing folders between the root and the file pass this
            // check.
            if (!_fileSystem.Directory.Exists(root))
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, "Root path does not exist");
            }

            // The target must be able to be a file; naming an existing folder is rejected.
            if (_fileSystem.Directory.Exists(path))
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, "The specified path is an existing directory");
            }

            // A path ending in a separator has an empty file name and is rejected with
            // CommandLineParser_NoFileNameInPath.
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_NoFileNameInPath, "No filename in path");
            }
        }
    }
}
