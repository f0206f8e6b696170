/*
 * Code-behind for the repair-complete screen, setting a new view model around the given close
 * command as DataContext.
 */
using GalaSoft.MvvmLight.Command;
using BootstrapperUI.ViewModels;
using System.Windows.Controls;

namespace BootstrapperUI.Views
{
    public partial class RepairCompleteView : UserControl
    {
        public RepairCompleteView(RelayCommand closeCommand)
        {
            this.DataContext = new RepairCompleteVM(closeCommand);
            InitializeComponent();
        }
    }
}
