/*
 * Navigates the wizard: exposes the fixed step view models, moves to a given step or to an error
 * step built from an exception, and closes. AfterSetup receives the running setup Task of
 * ISetupResult, with an overload that also takes the step to use as finish view.
 */
using System;
using System.Threading.Tasks;
using Interfaces.SetupProcedures;

namespace Interfaces.ViewModels
{
    public interface IWizardRouter
    {
        ISetupStepViewModel DriverSetupWarningNoteViewModel { get; }

        ISetupStepViewModel FinishViewModel { get; }

        ISetupStepViewModel FinishWithoutRestartViewModel { get; }

        ISetupStepViewModel LicenseStepViewModel { get; }

        ISetupStepViewModel ProgressViewModel { get; }

        ISetupStepViewModel RestartFailedViewModel { get; }

        ISetupStepViewModel UiInstallationViewModel { get; }

        ISetupStepViewModel WelcomeViewModel { get; }

        void Close();

        void MoveToErrorStep(Exception ex);

        void MoveToStep(ISetupStepViewModel step);

        Task AfterSetup(Task<ISetupResult> setupTask, ISetupStepViewModel finishView);

        Task AfterSetup(Task<ISetupResult> setupTask);
    }
}
