/*
 * Backs the maintenance screen that offers uninstall, an optional repair, and close. The
 * constructor the caller picks sets the mode. Passing a repair command shows the repair button and
 * the UninstallOrRepair heading; omitting it collapses the button and uses UninstallNoRepair.
 * Every value is get-only and fixed at construction.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System.Windows;

namespace BootstrapperUI.ViewModels
{
    public class UninstallVM : ViewModelBase
    {
        // General
        public RelayCommand CloseCommand { get; }
        public string UninstallOrRepair { get; }
        public string Close { get; }
        public string DependencyWarning { get; }

        // Repair-specific
        public RelayCommand RepairCommand { get; }
        public string Repair { get; }

        // Uninstall-specific
        public RelayCommand UninstallCommand { get; }
        public string Uninstall { get; }

        // Dynamic-type values
        public Visibility RepairButton { get; }

        /// <summary>
        /// Used when repair is offered, with all three commands set.
        /// </summary>
        public UninstallVM(RelayCommand closeCommand, RelayCommand repairCommand, RelayCommand uninstallCommand)
        {
            // General
            CloseCommand = closeCommand;
            UninstallOrRepair = Resources.Resources.UninstallOrRepair;
            Close = Resources.Resources.Close;
            DependencyWarning = Resources.Resources.DependencyWarning;
            
            // Repair-specific
            RepairCommand = repairCommand;
            Repair = Resources.Resources.Repair;
            
            // Uninstall-specific
            UninstallCommand = uninstallCommand;
            Uninstall = Resources.Resources.Uninstall;

            // Dynamic-type values
            RepairButton = Visibility.Visible;
        }

        /// <summary>
        /// In this form RepairCommand and Repair stay null. The Collapsed visibility takes the
        /// repair button out of the layout, so neither null value is shown or invoked.
        /// </summary>
        public UninstallVM(RelayCommand closeCommand, RelayCommand uninstallCommand)
        {
            // General
            CloseCommand = closeCommand;
            UninstallOrRepair = Resources.Resources.UninstallNoRepair;
            Close = Resources.Resources.Close;
            DependencyWarning = Resources.Resources.DependencyWarning;

            // Uninstall-specific
            UninstallCommand = uninstallCommand;
            Uninstall = Resources.Resources.Uninstall;

            // Dynamic-type values
            RepairButton = Visibility.Collapsed;
        }
    }
}
