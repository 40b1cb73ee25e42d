/*
 * Option with one path argument that puts setup into driver-extraction mode. During parsing,
 * Validate runs first and rejects arguments that cannot be resolved or whose root directory is
 * missing; SetConfig then sets the extract mode, forces silent mode and stores the fully resolved
 * path.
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
    /// Option responsible for extracting drivers.
    /// </summary>
    public class ExtractDriversCommandLineOption : CommandLineOptionBase
    {
        /// <summary>
        /// Used both to resolve the argument and to check that its root exists.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <inheritdoc/>
        public override IEnumerable<string> ParamsNames { get; } = new string[]
        {
            "path"
        };

        /// <inheritdoc/>
        public ExtractDriversCommandLineOption(IFileSystem fileSystem)
        {
            fileSystem.ThrowOnNull();
            _fileSystem = fileSystem;
        }

        /// <inheritdoc/>
        public override string FullName => "extractdrivers";

        /// <inheritdoc/>
        public override int ParamsNumber => 1;

        /// <inheritdoc/>
        public override string Description => "Extracts drivers to MUP defined folder structure";

        /// <inheritdoc/>
        public override void SetConfig(IConfig config, IEnumerable<string> parameters)
        {
            config.ThrowOnNull(nameof(config));
            parameters.ThrowOnNull(nameof(parameters));

            // Silent mode is forced along with the mode; SilentOnlyWithAcceptEulaValidationRule
            // exempts ExtractDrivers, so no /accepteula is needed.
            config.SetupMode = SetupMode.ExtractDrivers;
            config.SilentMode = true;
            // Single throws unless exactly one parameter is given; the path is resolved again
            // here, so a relative argument such as "drivers" is stored as an absolute path under
            // the current directory.
            config.ExtractDriversRootPath = _fileSystem.Path.GetFullPath(parameters.Single());
        }

        /// <inheritdoc/>
        public override void Validate(IEnumerable<string> parameters)
        {
            parameters.ThrowOnNull(nameof(parameters));

            // Any failure inside, including the root-missing error, is wrapped so that the caller
            // always sees CommandLineParser_InvalidPath with the wrapped error as the cause.
            try
            {
                string arg = parameters.Single();
                string filePath = _fileSystem.Path.GetFullPath(arg);
                // Only the root must exist, e.g. C:\ for C:\out\drv; the target folder itself may
                // be missing.
                if (!_fileSystem.Directory.Exists(_fileSystem.Path.GetPathRoot(filePath)))
                {
                    throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, "Root path does not exists.");
                }
            }
            catch (Exception ex)
            {
                throw new CommandLineParserException(InternalErrorCode.CommandLineParser_InvalidPath, "Extract drivers root path is invalid.", ex);
            }
        }
    }
}
