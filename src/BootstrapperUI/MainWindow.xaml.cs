/*
 * MEF-exported main window, created anew per request with its view model injected. Closing it
 * first goes to the view model, and once closed it shuts down the bootstrapper dispatcher.
 */
using BootstrapperUI.ViewModels;
using System.ComponentModel.Composition;
using System.Windows;

namespace BootstrapperUI
{
   [Export("MainWindow", typeof(Window))]
   [PartCreationPolicy(CreationPolicy.NonShared)]
   public partial class MainWindow
   {
      [ImportingConstructor]
      public MainWindow(MainWindowVM viewModel)
      {
         DataContext = viewModel;
         Closing += (sender, e) => viewModel.OnClosing(e);
         Closed += (sender, args) => BootstrapperUI.BootstrapperDispatcher.InvokeShutdown();

         InitializeComponent();
      }
   }
}
