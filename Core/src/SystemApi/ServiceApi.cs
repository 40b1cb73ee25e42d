/*
 * Decides whether the service named by PinningServiceName is running. It lists services through
 * the injected controller, logs what it finds, and turns every failure into false.
 */
using System;
using System.Linq;
using System.ServiceProcess;

namespace Core.SystemApi
{
    public class ServiceApi : Interfaces.Core.SystemApi.IServiceApi
    {
        private const string PinningServiceName = "iaStorAfsService";

        private readonly Interfaces.Logging.ILogger _logger;
        private readonly Interfaces.Core.SystemApi.IServiceController _serviceController;

        public ServiceApi(Interfaces.Logging.ILogger logger, Interfaces.Core.SystemApi.IServiceController serviceController)
        {
            _logger = logger;
            _serviceController = serviceController;
        }

        private Interfaces.Core.SystemApi.IService GetPinningService()
        {
            var services = _serviceController.GetServices();
            // Names match regardless of case. SingleOrDefault returns null when no service matches
            // but throws if more than one does, which IsPinningServiceRunning catches.
            return services.Where(s => s.ServiceName.Equals(PinningServiceName, StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();
        }

        public bool IsPinningServiceRunning()
        {
            try
            {
                var service = GetPinningService();
                if (service != null)
                {
                    _logger.Info($"{PinningServiceName} found, status: {service.Status}");
                    // Any status other than Running, such as StartPending or Stopped, gives false.
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                }
                else
                {
                    _logger.Info($"iaStorAfsService was not found");
                }
            }
            catch (Exception ex)
            {
                // Errors from the controller or the lookup are logged and reported as not running
                // instead of propagating to the caller.
                _logger.Error(ex, $"Exception while looking for pinning service(iaStorAfsService)");
                return false;
            }

            return false;
        }
    }
}
