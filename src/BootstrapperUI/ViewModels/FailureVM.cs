/*
 * Builds the text shown on the setup failure screen from one of three inputs: a ready-made
 * message, the engine's apply-complete result, or an engine error event. Each constructor stores
 * the close command and engine handle and loads the default localized labels. The two event-based
 * constructors then hand off to a processing method. That method logs the failure through the
 * engine and writes a hex-prefixed message into the error field. It may also replace the default
 * header in SetupFailed, so it must run after the defaults are assigned.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using BootstrapperUI.Resources;

namespace BootstrapperUI.ViewModels
{
    public class FailureVM : ViewModelBase
    {
        /// <summary>
        /// Written directly by the constructors and processing methods, so no change notification
        /// is raised for the initial message.
        /// </summary>
        string _errorMessage;
        readonly BootstrapperApplication _bootstrapper;

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; RaisePropertyChanged(nameof(ErrorMessage)); }
        }

        /// <summary>
        /// Settable because the processing methods swap in a more specific header for some
        /// failures; it raises no change notification.
        /// </summary>
        public string SetupFailed { get; set; }

        public string Close { get; }

        public string SetupFailure { get; }

        public string LogFile { get; }

        public RelayCommand CloseCommand { get; }

        public FailureVM(string errorMessage, RelayCommand closeCommand, BootstrapperApplication bootstrapper)
        {
            _bootstrapper = bootstrapper;
            CloseCommand = closeCommand;

            SetupFailed = Resources.Resources.SetupFailed;
            Close = Resources.Resources.Close;
            SetupFailure = Resources.Resources.SetupFailure;
            LogFile = Resources.Resources.LogFile;
            _errorMessage = errorMessage;
        }

        public FailureVM(ApplyCompleteEventArgs completeInfo, RelayCommand closeCommand, BootstrapperApplication bootstrapper)
        {
            _bootstrapper = bootstrapper;
            CloseCommand = closeCommand;

            SetupFailed = Resources.Resources.SetupFailed;
            Close = Resources.Resources.Close;
            SetupFailure = Resources.Resources.SetupFailure;
            LogFile = Resources.Resources.LogFile;
            // Runs after the default header is assigned so that any header chosen for a specific
            // status code overrides it.
            ProcessCompleteInfo(completeInfo);
        }

        public FailureVM(ErrorEventArgs errorInfo, RelayCommand closeCommand, BootstrapperApplication bootstrapper)
        {
            _bootstrapper = bootstrapper;
            CloseCommand = closeCommand;

            SetupFailed = Resources.Resources.SetupFailed;
            Close = Resources.Resources.Close;
            SetupFailure = Resources.Resources.SetupFailure;
            LogFile = Resources.Resources.LogFile;
            ProcessErrorInfo(errorInfo);
        }

        /// <summary>
        /// Picks a localized reason from the engine result. Only Result.None looks at the raw
        /// status, where four listed codes get their own reason and three of them also replace the
        /// header.
        /// </summary>
        void ProcessCompleteInfo(ApplyCompleteEventArgs completeInfo)
        {
            string friendlyReason;
            switch (completeInfo.Result)
            {
                case Result.Error:
                    friendlyReason = Resources.Resources.InstallError;
                    break;
                case Result.None:
                    // The status is compared as an unsigned 32-bit value so that the hex case
                    // labels match; any status not listed gets the generic unknown reason.
                    switch ((uint)completeInfo.Status)
                    {
                        case 0x80070642:
                            SetupFailed = Resources.Resources.InstallCancelledHeader;
                            friendlyReason = Resources.Resources.InstallCancelled;
                            break;
                        case 0x80072EE7:
                            SetupFailed = Resources.Resources.InternetConnectionRequiredHeader;
                            friendlyReason = Resources.Resources.InternetConnectionRequired;
                            break;
                        case 0x800713EC:
                            // This code keeps the default header and changes only the reason.
                            friendlyReason = Resources.Resources.InstallFailedStopBlock;
                            break;
                        case 0x80070652:
                            SetupFailed = Resources.Resources.InstallAlreadyRunningHeader;
                            friendlyReason = Resources.Resources.InstallAlreadyRunning;
                            break;
                        default:
                            friendlyReason = Resources.Resources.InstallUnknown;
                            break;
                    }
                    break;
                case Result.Cancel:
                    friendlyReason = Resources.Resources.InstallCancelled;
                    break;
                case Result.Abort:
                    friendlyReason = Resources.Resources.InstallAborted;
                    break;
                default:
                    friendlyReason = Resources.Resources.InstallUnexpected;
                    break;
            }
            _bootstrapper.Engine.Log(LogLevel.Error, string.Format("Failure from ApplyComplete: 0x{0:X8}: {1}: {2}", (uint)completeInfo.Status, completeInfo.Result, friendlyReason));
            // Example: a status of 5 with Result.Error yields "0x00000005: " followed by the
            // InstallError text, because X8 pads to eight upper-case hex digits.
            _errorMessage = string.Format("0x{0:X8}: {1}", (uint)completeInfo.Status, friendlyReason);
        }

        /// <summary>
        /// Logs the full error and its data, then composes the displayed message from the error
        /// code and the engine's own message text.
        /// </summary>
        void ProcessErrorInfo(ErrorEventArgs errorInfo)
        {
            // The " in <package>" part is added only when PackageId has non-whitespace text.
            _bootstrapper.Engine.Log(LogLevel.Error, string.Format("Error ({0}){1}: 0x{2:X8} {3}", errorInfo.ErrorType, string.IsNullOrWhiteSpace(errorInfo.PackageId) ? "" : " in " + errorInfo.PackageId, (uint) errorInfo.ErrorCode, errorInfo.ErrorMessage));
            // Each data entry is logged on its own line after the main error line.
            foreach (var info in errorInfo.Data)
            {
                _bootstrapper.Engine.Log(LogLevel.Error, "Data: " + info);
            }

            string additionalDescription = null;
            // Only the two HTTP authentication error types change anything: they replace the
            // header and add an extra sentence. Every other type leaves additionalDescription
            // null.
            switch (errorInfo.ErrorType)
            {
                case ErrorType.HttpServerAuthentication:
                case ErrorType.HttpProxyAuthentication:
                    SetupFailed = Resources.Resources.InstallErrorServerConnectionHeader;
                    additionalDescription = Resources.Resources.InstallErrorServerConnection;
                    break;
                case ErrorType.Elevate:
                    break;
                case ErrorType.WindowsInstaller:
                    break;
                case ErrorType.ExePackage:
                    break;
                case ErrorType.Apply:
                    break;
                default:
                    break;
            }

            // Example: code 5 with message "Access denied" and no extra description gives
            // "0x00000005 - Access denied."; when there is a description, a space and that
            // sentence follow the period.
            _errorMessage = string.Format("0x{0:X8} - {1}.{2}", (uint)errorInfo.ErrorCode, errorInfo.ErrorMessage, additionalDescription != null ? " " + additionalDescription : "");
        }
    }
}
