using System.Collections.Generic;
using System.Linq;
using Interfaces.Core.Config;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// Abstraction class for options supported by command line.
    /// </summary>
    public abstract class CommandLineOptionBase : ICommandLineOption
    {
        /// <inheritdoc/>
        public abstract string Description { get; }

        /// <inheritdoc/>
        public virtual IEnumerable<string> ParamsNames => Enumerable.Empty<string>();

        /// <inheritdoc/>
        public virtual int ParamsNumber => 0;

        /// <inheritdoc/>
        public virtual bool Public => false;

        /// <inheritdoc/>
        public virtual string ShortName => null;

        /// <inheritdoc/>
        public abstract string FullName { get; }

        /// <inheritdoc/>
        public abstract void SetConfig(IConfig config, IEnumerable<string> parameters);

        /// <inheritdoc/>
        public virtual void Validate(IEnumerable<string> parameters)
        {
        }
    }
}
