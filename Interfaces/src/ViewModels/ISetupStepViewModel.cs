/*
 * A wizard step exposing its data template, CloseReason and close-enabled flag, with change
 * notification.
 */
using System.ComponentModel;

namespace Interfaces.ViewModels
{
    public interface ISetupStepViewModel : INotifyPropertyChanged
    {
        string DataTemplate { get; }
        CloseReason CloseReason { get; }
        bool IsCloseEnabled { get; }
    }
}
