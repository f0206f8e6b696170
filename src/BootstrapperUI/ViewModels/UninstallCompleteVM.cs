/*
 * The caller supplies the close command, and the three labels are read from the resources at
 * construction. Every property is get-only, so the view binds to fixed values and no change
 * notifications are raised.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperUI.ViewModels
{
    /// <summary>
    /// Completion screen shown after removal.
    /// </summary>
    public class UninstallCompleteVM : ViewModelBase
    {
        public RelayCommand CloseCommand { get; }
        public string UninstallComplete { get; }
        public string SoftwareRemoved { get; }
        public string Close { get; }

        public UninstallCompleteVM(RelayCommand closeCommand)
        {
            CloseCommand = closeCommand;

            UninstallComplete = Resources.Resources.UninstallComplete;
            SoftwareRemoved = Resources.Resources.SoftwareRemoved;
            Close = Resources.Resources.Close;
        }
    }
}
