/*
 * Feeds the restart screen a restart command supplied by the caller, plus labels read once from
 * the resources.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperUI.ViewModels
{
    public class RestartVM : ViewModelBase
    {
        public RelayCommand RestartCommand { get; }
        public string RestartRequired { get; }
        public string RestartRequiredDetail { get; }
        public string Restart { get; }

        public RestartVM(RelayCommand restartCommand, InstallState installState)
        {
            RestartCommand = restartCommand;

            RestartRequired = Resources.Resources.RestartRequired;
            // Only a repair gets the repair-specific detail. Installing, uninstalling and any
            // other state share the general restart text.
            RestartRequiredDetail = installState == InstallState.Repairing ?
                Resources.Resources.RepairRestartRequiredDetail :
                Resources.Resources.RestartRequiredDetail;
            Restart = Resources.Resources.Restart;
        }
    }
}
