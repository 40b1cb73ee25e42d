/*
 * Records a "reboot pending" flag as a global atom named by a fixed GUID string, so the flag is
 * kept outside this object. Reading the property checks whether the atom exists, and setting it
 * adds or deletes the atom.
 */
using Interfaces.Core;
using System;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;

namespace Core
{
    public class RebootPendingApi : IRebootPendingApi
    {
        private readonly IGlobalAtomApi _globalAtomApi;
        private readonly ILogger _logger;
        private const string guid = "87A55813-1CF2-475C-B10C-981469CE9CFD";

        public RebootPendingApi(ILogger logger, IGlobalAtomApi globalAtomApi)
        {
            _logger = logger;
            _globalAtomApi = globalAtomApi;
        }

        public bool IsRebootPending
        {
            // The flag is read from the atom on every access, so there is no cached value.
            get => CheckIfAtomExists();
            set
            {
                if (value)
                    SetAtom();
                else
                    _globalAtomApi.DeleteAtom(guid);
            }
        }

        private void SetAtom()
        {
            try
            {
                _globalAtomApi.SetAtom(guid);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Setting reboot pending failed");
            }
        }

        private bool CheckIfAtomExists()
        {
            try
            {
                // A non-null result from FindAtom means the flag is set. Any exception is logged
                // and reported as false.
                return _globalAtomApi.FindAtom(guid) != null;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return false;
        }
    }
}
