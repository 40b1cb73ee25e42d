/*
 * Decides whether an INF document applies to this machine by handing the document's device IDs to
 * the injected hardware checker and treating at least one returned device as installable. The
 * public methods null-check the document and delegate to a private helper. The helper logs the
 * document name and its IDs, queries the checker, logs either a no-match note or the matched
 * devices, and returns the matches. The synchronous and asynchronous paths do the same steps and
 * differ only in which checker method they await.
 */
namespace Core.Inf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Interfaces.Core.Hardware;
    using Interfaces.Core.Inf;
    using Interfaces.Logging;
    using SetupRST.Tools;

    public class InfChecker : IInfChecker
    {
        private readonly ILogger _logger;

        private readonly IHardwareChecker _hardwareChecker;

        public InfChecker(ILogger logger, IHardwareChecker hardwareChecker)
        {
            _logger = logger;
            _hardwareChecker = hardwareChecker;
        }

        public bool CanBeInstalled(IInfDocument document)
        {
            document.ThrowOnNull("document");
            // True when the helper's sequence yields at least one device; the sequence is
            // enumerated again here after the helper's own Count and Join.
            return this.GetInfMatchingDevices(document).Any();
        }

        public async Task<bool> CanBeInstalledAsync(IInfDocument document)
        {
            document.ThrowOnNull("document");
            return (await this.GetInfMatchingDevicesAsync(document)).Any();
        }

        private IEnumerable<IDevice> GetInfMatchingDevices(IInfDocument document)
        {
            _logger.Info("Checking if " + document.Name + " match platform");

            var deviceIds = document.DeviceIds;
            _logger.Info(Environment.NewLine + string.Join(Environment.NewLine, deviceIds));
            var matchingDevices = _hardwareChecker.GetMatchedDevices(deviceIds);

            // Count walks the whole sequence just to test for emptiness; an empty result is only
            // logged, not treated as an error here.
            if (matchingDevices.Count() < 1)
            {
                _logger.Info("No matching device found.");
            }
            else
            {
                _logger.Info("Matching device(s):");
                _logger.Info(string.Join(Environment.NewLine, matchingDevices));
            }

            return matchingDevices;
        }

        private async Task<IEnumerable<IDevice>> GetInfMatchingDevicesAsync(IInfDocument document)
        {
            _logger.Info("Checking if " + document.Name + " match platform");

            var deviceIds = document.DeviceIds;
            _logger.Info(Environment.NewLine + string.Join(Environment.NewLine, deviceIds));
            var matchingDevices = await _hardwareChecker.GetMatchedDevicesAsync(deviceIds);

            if (matchingDevices.Count() < 1)
            {
                _logger.Info("No matching device found.");
            }
            else
            {
                _logger.Info("Matching device(s):");
                _logger.Info(string.Join(Environment.NewLine, matchingDevices));
            }

            return matchingDevices;
        }
    }
}
