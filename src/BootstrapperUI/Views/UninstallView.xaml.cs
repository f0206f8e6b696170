/*
 * Code-behind for the uninstall screen. One constructor also passes a repair command, and the
 * other builds the view model with only the close and uninstall commands. Each one assigns the
 * DataContext before InitializeComponent.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows.Controls;
using BootstrapperUI.ViewModels;

namespace BootstrapperUI.Views
{
    public partial class UninstallView : UserControl
    {
        public UninstallView(RelayCommand closeCommand, RelayCommand repairCommand, RelayCommand uninstallCommand)
        {
            this.DataContext = new UninstallVM(closeCommand, repairCommand, uninstallCommand);
            InitializeComponent();
        }

        public UninstallView(RelayCommand closeCommand, RelayCommand uninstallCommand)
        {
            this.DataContext = new UninstallVM(closeCommand, uninstallCommand);
            InitializeComponent();
        }
    }
}
