using System.Threading.Tasks;

namespace Interfaces
{
    /// <summary>
    /// Used where building the object needs awaited work, such as loading data first.
    /// </summary>
    public interface IFactoryAsync<TObj>
    {
        /// <summary>
        /// Asynchronously create instance of <see cref="TObj"/>
        /// </summary>
        Task<TObj> CreateAsync();
    }

    /// <summary>
    /// Same as the one-type factory, but the caller supplies creation arguments.
    /// </summary>
    public interface IFactoryAsync<TObj, TArgs>
    {
        /// <summary>
        /// Asynchronously create instance of <see cref="TObj"/>
        /// </summary>
        /// <param name="args">passed object to use during <see cref="TObj"/> instance creation</param>
        Task<TObj> CreateAsync(TArgs args);
    }
}
