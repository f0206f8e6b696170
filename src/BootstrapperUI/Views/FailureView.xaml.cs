/*
 * Failure screen that can be built from a message, an apply-complete result or an engine error.
 * Each constructor wraps its input in a FailureVM, binds it, and then rewrites the setup-failure
 * text. When that text has exactly one "{0}", the placeholder becomes the log file name as a
 * hyperlink to the bundle log, opened through the shell.
 */
using BootstrapperUI.ViewModels;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace BootstrapperUI.Views
{
   public partial class FailureView
   {
      private readonly BootstrapperApplication _bootstrapper;

      public FailureView(string errorMessage, RelayCommand closeCommand, BootstrapperApplication bootstrapper)
      {
         _bootstrapper = bootstrapper;
         FailureVM viewModel = new FailureVM(errorMessage, closeCommand, bootstrapper);
         DataContext = viewModel;
         InitializeComponent();
         // Must run after InitializeComponent, because it writes into SetupFailedTextBlock.
         LoadSetupFailed(viewModel);
      }

      public FailureView(ApplyCompleteEventArgs completeInfo, RelayCommand closeCommand, BootstrapperApplication bootstrapper)
      {
         _bootstrapper = bootstrapper;
         FailureVM viewModel = new FailureVM(completeInfo, closeCommand, bootstrapper);
         DataContext = viewModel;
         InitializeComponent();
         LoadSetupFailed(viewModel);
      }

      public FailureView(ErrorEventArgs errorInfo, RelayCommand closeCommand, BootstrapperApplication bootstrapper)
      {
         _bootstrapper = bootstrapper;
         FailureVM viewModel = new FailureVM(errorInfo, closeCommand, bootstrapper);
         DataContext = viewModel;
         InitializeComponent();
         LoadSetupFailed(viewModel);
      }

      private void LoadSetupFailed(FailureVM viewModel)
      {
         if (viewModel.SetupFailure == null)
         {
            return;
         }

         string[] split = viewModel.SetupFailure.Split(new[] { "{0}" }, StringSplitOptions.None);
         // Exactly two parts means "{0}" appears once; zero or several occurrences leave the text
         // unchanged. E.g. "See {0} for details" becomes "See ", the link and " for details".
         if (split.Length != 2)
         {
            SetupFailedTextBlock.Text = viewModel.SetupFailure;
            return;
         }

         SetupFailedTextBlock.Inlines.Clear();
         SetupFailedTextBlock.Inlines.Add(split[0]);

         try
         {
            // If building a URI from WixBundleLog fails, the log name is added as plain text
            // instead.
            Hyperlink hyperlink = new Hyperlink { NavigateUri = new Uri(_bootstrapper.Engine.StringVariables["WixBundleLog"]) };
            hyperlink.Inlines.Add(viewModel.LogFile);
            hyperlink.RequestNavigate += Hyperlink_OnRequestNavigate;
            SetupFailedTextBlock.Inlines.Add(hyperlink);
         }
         catch
         {
            SetupFailedTextBlock.Inlines.Add(viewModel.LogFile);
         }

         SetupFailedTextBlock.Inlines.Add(split[1]);
      }

      private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
      {
         Process.Start(e.Uri.ToString());
      }
   }
}
