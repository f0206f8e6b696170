using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperUI.ViewModels
{
    /// <summary>
    /// Completion screen shown after a repair.
    /// </summary>
    internal class RepairCompleteVM : ViewModelBase
    {
        public RelayCommand CloseCommand { get; }
        public string RepairComplete { get; }
        public string SoftwareRepaired { get; }
        public string Close { get; }

        public RepairCompleteVM(RelayCommand closeCommand)
        {
            CloseCommand = closeCommand;

            // The repair screen reuses the uninstall heading and removal text, so rewording those
            // resources changes this screen too.
            RepairComplete = Resources.Resources.UninstallComplete;
            SoftwareRepaired = Resources.Resources.SoftwareRemoved;
            Close = Resources.Resources.Close;
        }
    }
}
