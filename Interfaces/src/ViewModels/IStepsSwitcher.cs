/*
 * Switches to a given step view model and asks the application to close; contravariant in T.
 */
namespace Interfaces.ViewModels
{
    public interface IStepsSwitcher<in T> where T : ISetupStepViewModel
    {
        void SwitchStep(T nextStepViewModel);

        void InvokeApplicationClose();
    }
}
