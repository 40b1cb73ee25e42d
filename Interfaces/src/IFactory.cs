namespace Interfaces
{
    /// <summary>
    /// Covariant in the result and contravariant in the arguments, so a factory of a derived type
    /// can stand in.
    /// </summary>
    public interface IFactory<out TObj, in TArgs>
    {
        /// <summary>
        /// Creates instance of <see cref="TObj"/>
        /// </summary>
        /// <param name="args">Arguments to use during <see cref="TObj"/> instance creation</param>
        TObj Create(TArgs args);
    }
}
