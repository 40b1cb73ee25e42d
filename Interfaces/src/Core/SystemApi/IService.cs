/*
 * Pairs a service's name with its ServiceControllerStatus from System.ServiceProcess.
 */
using System.ServiceProcess;

namespace Interfaces.Core.SystemApi
{
    public interface IService
    {
        string ServiceName { get; }

        ServiceControllerStatus Status { get; }
    }
}
