/*
 * Holds the caller's close command and the localized texts for the repair-finished screen. All
 * values are read once in the constructor and are get-only, so no notifications are needed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperUI.ViewModels
{
    internal class RepairCompleteVM : ViewModelBase
    {
        public RelayCommand CloseCommand { get; }
        public string RepairComplete { get; }
        public string SoftwareRepaired { get; }
        public string Close { get; }

        public RepairCompleteVM(RelayCommand closeCommand)
        {
            CloseCommand = closeCommand;

            RepairComplete = Resources.Resources.RepairComplete;
            SoftwareRepaired = Resources.Resources.SoftwareRepaired;
            Close = Resources.Resources.Close;
        }
    }
}
