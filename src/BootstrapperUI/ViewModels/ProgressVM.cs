/*
 * Tracks the installer engine's progress for the progress screen. It exposes a percentage, a
 * status message and a cancel flag, and each raises a change notification for binding. With
 * several packages, the Progress event drives the percentage, MSI messages switch the message per
 * package, and ExecuteProgress only decides when cancel is turned off. With one package,
 * ExecuteProgress alone sets the percentage. The heading text is picked once from the install
 * state.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using BootstrapperUI.Resources;

namespace BootstrapperUI.ViewModels
{
    public class ProgressVM : ViewModelBase
    {
        private int _progress;
        /// <summary>
        /// Set by OnProgress when there are several packages and by OnExecuteProgress when there is
        /// one. The setter raises a notification even when the value is unchanged.
        /// </summary>
        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                RaisePropertyChanged(nameof(Progress));
            }
        }

        /// <summary>
        /// The constructor writes the field directly, so the starting message raises no change
        /// notification.
        /// </summary>
        private string _message;
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Starts enabled. Only the multi-package branch of OnExecuteProgress clears it, and
        /// nothing here sets it back.
        /// </summary>
        private bool _cancelEnabled = true;
        public bool CancelEnabled
        {
            get => _cancelEnabled;
            set
            {
                _cancelEnabled = value;
                RaisePropertyChanged(nameof(CancelEnabled));
            }
        }

        /// <summary>
        /// Fixed at construction. It decides which engine events are subscribed and which handler
        /// updates Progress.
        /// </summary>
        private readonly bool _hasMultiplePackages;
        private readonly InstallState _installState;

        public string SetupProgress { get; }
        public string Processing { get; }
        public string Cancel { get; }
        public RelayCommand CancelCommand { get; }

        public ProgressVM(BootstrapperApplication bootstrapper, RelayCommand cancelCommand, bool hasMultiplePackages, InstallState installState)
        {
            _hasMultiplePackages = hasMultiplePackages;
            _installState = installState;
            if (hasMultiplePackages)
            {
                bootstrapper.ExecuteMsiMessage += OnExecuteMsiMessage;
                bootstrapper.Progress += OnProgress;
                _message = Resources.Resources.Initializing;
            }
            else
            {
                _message = Resources.Resources.ProgramName;
            }
            // Subscribed in both modes, but with several packages this handler never touches
            // Progress.
            bootstrapper.ExecuteProgress += OnExecuteProgress;

            CancelCommand = cancelCommand;

            // Installing, Repairing and Uninstalling each get their own heading. Any other state
            // falls back to the generic setup text.
            switch (_installState)
            {
                case InstallState.Installing:
                    SetupProgress = Resources.Resources.InstallProgress;
                    break;
                case InstallState.Repairing:
                    SetupProgress = Resources.Resources.RepairProgress;
                    break;
                case InstallState.Uninstalling:
                    SetupProgress = Resources.Resources.UninstallProgress;
                    break;
                default:
                    SetupProgress = Resources.Resources.SetupProgress;
                    break;
            }

            Processing = Resources.Resources.Processing;
            Cancel = Resources.Resources.Cancel;
        }

        private void OnExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            // For example, DCAInstaller reporting 98 disables cancel and 97 does not. Other
            // packages never change the cancel state.
            if (_hasMultiplePackages)
            {
                // Disable cancel as soon as we get to the DCA install, which we cannot sync messages to
                if (e.PackageId == "DCAInstaller" && e.ProgressPercentage >= 98)
                    CancelEnabled = false;
            }
            else
            {
                // Make Repair's progress use the same method as other operations
                if (_installState == InstallState.Repairing)
                    Progress = e.OverallPercentage;
                else
                    Progress = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Only PackageId is checked and the MSI message content is ignored. Packages other than
        /// these two leave Message as it was.
        /// </summary>
        private void OnExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            if (e.PackageId == "DriverSupportAssistantInstaller")
            {
                // Revert back to ProgramName at start of DSA
                Message = Resources.Resources.ProgramName;
                return;
            }
            if (e.PackageId == "DCAInstaller")
            {
                Message = "Intel® Computing Improvement Program";
                return;
            }
        }

        /// <summary>
        /// Subscribed only when there are several packages, so the bar follows overall progress
        /// across every package.
        /// </summary>
        private void OnProgress(object sender, ProgressEventArgs e)
        {
            Progress = e.OverallPercentage;
        }
    }
}
