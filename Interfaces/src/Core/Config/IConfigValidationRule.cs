namespace Interfaces.Core.Config
{
    public interface IConfigValidationRule
    {
        /// <summary>
        /// Validates the config.
        /// </summary>
        /// <param name="config">The config.</param>
        void Validate(IConfig config);
    }
}
