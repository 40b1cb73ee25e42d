namespace Interfaces
{
    /// <summary>
    /// Covariant in the result and contravariant in the arguments, so a factory of a derived type
    /// can stand in.
    /// </summary>
    public interface IFactory<out Tobj, in Yargs>
    {
        /// <summary>
        /// Creates instance of <see cref="Tobj"/>
        /// </summary>
        /// <param name="args">Arguments to use during <see cref="Tobj"/> instance creation</param>
        Tobj Create(Yargs args);
    }
}
