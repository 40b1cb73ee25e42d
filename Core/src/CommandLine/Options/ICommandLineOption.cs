/*
 * Describes one command-line option: its names, help text, visibility and expected parameters,
 * with methods to validate the parameters and apply them to an IConfig.
 */
namespace Core.CommandLine.Options
{
    using System.Collections.Generic;
    using Interfaces.Core.Config;

    public interface ICommandLineOption
    {
        string Description { get; }

        string FullName { get; }

        IEnumerable<string> ParamsNames { get; }

        int ParamsNumber { get; }

        bool Public { get; }

        string ShortName { get; }

        void SetConfig(IConfig config, IEnumerable<string> parameters);

        void Validate(IEnumerable<string> parameters);
    }
}
