/*
 * Completion screen whose InstallCompleteVM wraps the close and launch commands passed in by the
 * caller.
 */
using BootstrapperUI.ViewModels;
using GalaSoft.MvvmLight.Command;

namespace BootstrapperUI.Views
{
   public partial class InstallCompleteView
   {
      public InstallCompleteView(RelayCommand closeCommand, RelayCommand launchCommand)
      {
         DataContext = new InstallCompleteVM(closeCommand, launchCommand);
         InitializeComponent();
      }
   }
}
