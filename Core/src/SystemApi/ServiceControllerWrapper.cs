/*
 * Adapts ServiceController.GetServices to the IService interface by copying each service's name
 * and status into a Service object. The returned list is therefore a snapshot that does not follow
 * later status changes.
 */
using System.Collections.Generic;
using System.ServiceProcess;

namespace Core.SystemApi
{
    public class ServiceControllerWrapper : Interfaces.Core.SystemApi.IServiceController
    {
        public IEnumerable<Interfaces.Core.SystemApi.IService> GetServices()
        {
            var services = ServiceController.GetServices();
            var result = new List<Interfaces.Core.SystemApi.IService>();
            foreach (var service in services)
            {
                Interfaces.Core.SystemApi.IService serviceWrapper = new Service(service.ServiceName, service.Status);
                result.Add(serviceWrapper);
            }

            // The list is filled eagerly, so enumerating it again does not query the system again.
            return result;
        }
    }
}
