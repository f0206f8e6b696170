/*
 * Code-behind for the restart screen, whose view model receives the restart command and the
 * current install state.
 */
using GalaSoft.MvvmLight.Command;
using BootstrapperUI.ViewModels;
using System.Windows.Controls;

namespace BootstrapperUI.Views
{
    public partial class RestartView : UserControl
    {
        public RestartView(RelayCommand restartCommand, ViewModels.InstallState installState)
        {
            this.DataContext = new RestartVM(restartCommand, installState);
            InitializeComponent();
        }
    }
}
