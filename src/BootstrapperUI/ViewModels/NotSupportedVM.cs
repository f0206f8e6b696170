/*
 * Supplies the localized texts and the caller's close command that a not-supported screen binds
 * to; the message starts as the silent-mode text and can be replaced later.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using BootstrapperUI.Resources;

namespace BootstrapperUI.ViewModels
{
    public class NotSupportedVM : ViewModelBase
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                // The string must match the property name exactly, or bound views will not
                // refresh.
                RaisePropertyChanged("Message");
            }
        }

        public string NotSupported { get; }
        public string Close { get; }
        public RelayCommand CloseCommand { get; }

        public NotSupportedVM(RelayCommand closeCommand)
        {
            CloseCommand = closeCommand;
            NotSupported = Resources.Resources.NotSupported;
            Close = Resources.Resources.Close;
            _message = Resources.Resources.SilentModeUnsupported;
        }
    }
}
