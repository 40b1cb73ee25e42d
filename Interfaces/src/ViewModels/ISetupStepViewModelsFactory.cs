/*
 * Creates every wizard step view model. Most steps take the IWizardRouter, and the welcome,
 * license, driver warning note and UI installation steps also take ISetupConfig. The two failure
 * steps take no router: they receive either an exception or a list of InternalErrorCode values,
 * plus a close Action. The warnings step takes the reboot need and the warning codes.
 */
using System;
using System.Collections.Generic;
using Interfaces.Core;

namespace Interfaces.ViewModels
{
    public interface ISetupStepViewModelsFactory
    {
        ISetupStepViewModel CreateWelcomeViewModel(IWizardRouter router, ISetupConfig setupConfig);

        ISetupStepViewModel CreateLicenseStepViewModel(IWizardRouter router, ISetupConfig setupConfig);

        ISetupStepViewModel CreateDriverSetupWarningNoteViewModel(IWizardRouter router, ISetupConfig setupConfig);

        ISetupStepViewModel CreateUiInstallationViewModel(IWizardRouter router, ISetupConfig setupConfig);

        ISetupStepViewModel CreateProgressViewModel(IWizardRouter router);

        ISetupStepViewModel CreateFinishViewModel(IWizardRouter router);

        ISetupStepViewModel CreateRestartFailedViewModel(IWizardRouter router);

        ISetupStepViewModel CreateSetupFailedViewModel(Exception ex, Action closeAction);

        ISetupStepViewModel CreateSetupFailedViewModel(IEnumerable<InternalErrorCode> codes, Action closeAction);

        ISetupStepViewModel CreateFinishSetupWithoutRestartViewModel(IWizardRouter router);

        ISetupStepViewModel CreateSetupWarningsViewModel(IWizardRouter router, bool needReboot, IEnumerable<InternalErrorCode> warningCodes);
    }
}
