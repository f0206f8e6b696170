/*
 * Start screen that binds an InstallVM built from the close and install commands, set as
 * DataContext before the XAML loads.
 */
using BootstrapperUI.ViewModels;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperUI.Views
{
   public partial class InstallView
   {
      public InstallView(RelayCommand closeRelayCommand, RelayCommand installRelayCommand)
      {
         InstallVM viewModel = new InstallVM(closeRelayCommand, installRelayCommand);
         DataContext = viewModel;
         InitializeComponent();
      }
   }
}
