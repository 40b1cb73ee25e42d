using System.Threading.Tasks;

namespace Interfaces
{
    /// <summary>
    /// Used where building the object needs awaited work, such as loading data first.
    /// </summary>
    public interface IFactoryAsync<Tobj>
    {
        /// <summary>
        /// Asynchronously create instance of <see cref="Tobj"/>
        /// </summary>
        Task<Tobj> CreateAsync();
    }

    /// <summary>
    /// Same as the one-type factory, but the caller supplies creation arguments.
    /// </summary>
    public interface IFactoryAsync<Tobj, Yargs>
    {
        /// <summary>
        /// Asynchronously create instance of <see cref="Tobj"/>
        /// </summary>
        /// <param name="args">passed object to use during <see cref="Tobj"/> instance creation</param>
        Task<Tobj> CreateAsync(Yargs args);
    }
}
