/*
 * Starts a system restart through the CIM helper, logging the attempt and any failure.
 */
using Interfaces.Core.Cim;
using Interfaces.Core.SystemApi;
using System;
using Interfaces.Logging;

namespace Core.SystemApi
{
    public class SystemRestartApi : ISystemRestartApi
    {
        private readonly ICimHelper _cimHelper;
        private readonly ILogger _logger;

        public SystemRestartApi(ICimHelper cimHelper, ILogger logger)
        {
            _cimHelper = cimHelper;
            _logger = logger;
        }

        /// <summary>
        /// Returns true when the helper call returns without throwing. Any exception is logged and
        /// turned into false.
        /// </summary>
        public bool RestartSystem()
        {
            try
            {
                _logger.Info("Invoking restart ...");
                _cimHelper.RestartSystem();
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Restart failed");
                return false;
            }
        }
    }
}
