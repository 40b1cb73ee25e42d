/*
 * Holds a snapshot of a service's name and status. A null or empty name is stored as an empty
 * string, so ServiceName is never null, and in that case Status stays at the enum's default value.
 */
using System.ServiceProcess;

namespace Core.SystemApi
{
    public class Service : Interfaces.Core.SystemApi.IService
    {
        public Service(string serviceName, ServiceControllerStatus serviceStatus)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                ServiceName = string.Empty;
            }
            else
            {
                ServiceName = serviceName;
                Status = serviceStatus;
            }
        }

        public ServiceControllerStatus Status { get; private set; }
        public string ServiceName { get; private set; }
    }
}
