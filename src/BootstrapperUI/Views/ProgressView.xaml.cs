/*
 * Progress screen that binds a ProgressVM built from the bootstrapper, cancel command,
 * multiple-package flag and install state. It is set as DataContext before InitializeComponent.
 */
using BootstrapperUI.ViewModels;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUI.Views
{
   public partial class ProgressView
   {
      public ProgressView(BootstrapperApplication bootstrapper, RelayCommand cancelCommand, bool hasMultiplePackages, ViewModels.InstallState installState)
      {
         ProgressVM viewModel = new ProgressVM(bootstrapper, cancelCommand, hasMultiplePackages, installState);
         DataContext = viewModel;
         InitializeComponent();
      }
   }
}
