/*
 * Combines several downgrade guards into one, forwarding each call to every wrapped guard in the
 * order given to the constructor. Install runs all of them in turn. The allow checks return true
 * only when every guard agrees, and return true for an empty list.
 */
using System.Threading.Tasks;
using Interfaces.Core.DowngradeGuard;

namespace Core.DowngradeGuard
{
    public class DowngradeGuardAggregate : IDowngradeGuard
    {
        private readonly IDowngradeGuard[] _guards;

        public DowngradeGuardAggregate(params IDowngradeGuard[] guards)
        {
            _guards = guards;
        }

        public void Install()
        {
            foreach (var guard in _guards)
            {
                guard.Install();
            }
        }

        public async Task InstallAsync()
        {
            foreach (var guard in _guards)
            {
                await guard.InstallAsync();
            }
        }

        public bool IsAllowed(System.Version installedVersion)
        {
            var result = true;

            foreach (var guard in _guards)
            {
                // Because of the short-circuit, once a guard returns false the remaining guards'
                // IsAllowed is never called.
                result = result && guard.IsAllowed(installedVersion);
            }

            return result;
        }

        public async Task<bool> IsAllowedAsync(System.Version installedVersion)
        {
            var result = true;

            foreach (var guard in _guards)
            {
                result = result && await guard.IsAllowedAsync(installedVersion);
            }

            return result;
        }
    }
}
