/*
 * Code-behind for the uninstall-complete screen, binding a new view model around the supplied
 * close command.
 */
using GalaSoft.MvvmLight.Command;
using BootstrapperUI.ViewModels;
using System.Windows.Controls;

namespace BootstrapperUI.Views
{
    public partial class UninstallCompleteView : UserControl
    {
        public UninstallCompleteView(RelayCommand closeCommand)
        {
            this.DataContext = new UninstallCompleteVM(closeCommand);
            InitializeComponent();
        }
    }
}
