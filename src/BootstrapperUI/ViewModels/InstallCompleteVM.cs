/*
 * Holds the localized texts and the caller-supplied close and launch commands for the screen shown
 * after a successful install; every value is fixed at construction.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using BootstrapperUI.Resources;

namespace BootstrapperUI.ViewModels
{
    public class InstallCompleteVM : ViewModelBase
    {
        public RelayCommand CloseCommand { get; }
        public RelayCommand LaunchCommand { get; }
        public string InstallationComplete { get; }
        public string SuccessfullyInstalled { get; }
        public string Close { get; }
        public string Launch { get; }

        /// <summary>
        /// The commands are passed in, so the caller decides what closing and launching do.
        /// </summary>
        public InstallCompleteVM(RelayCommand closeCommand, RelayCommand launchCommand)
        {
            CloseCommand = closeCommand;
            LaunchCommand = launchCommand;

            InstallationComplete = Resources.Resources.InstallationComplete;
            SuccessfullyInstalled = Resources.Resources.SuccessfullyInstalled;
            Close = Resources.Resources.Close;
            Launch = Resources.Resources.Launch;
        }
    }
}
