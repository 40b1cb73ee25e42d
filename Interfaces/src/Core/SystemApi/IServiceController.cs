/*
 * Returns a sequence of IService values, each carrying a name and status.
 */
using System.Collections.Generic;

namespace Interfaces.Core.SystemApi
{
    public interface IServiceController
    {
        IEnumerable<IService> GetServices();
    }
}
