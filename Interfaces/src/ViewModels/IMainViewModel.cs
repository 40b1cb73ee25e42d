/*
 * Main window model: switches steps, raises property changes and toggles a loading panel.
 */
using System.ComponentModel;

namespace Interfaces.ViewModels
{
    public interface IMainViewModel : IStepsSwitcher<ISetupStepViewModel>, INotifyPropertyChanged
    {
        bool IsLoadingPanelOpened { get; set; }
    }
}
