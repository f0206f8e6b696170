using BootstrapperUI.ViewModels;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace BootstrapperUI.Views
{
   public partial class IcipConsentView
   {
      public IcipConsentView(RelayCommand acceptCommand, RelayCommand declineCommand, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication bootstrapper)
      {
         IcipConsentVM viewModel = new IcipConsentVM(acceptCommand, declineCommand, bootstrapper);
         DataContext = viewModel;
         InitializeComponent();
         // Runs after InitializeComponent, since the named text blocks exist only from then on.
         LoadCopy(ConsentTextBlock, viewModel.ConsentCopy);
         LoadCopy(ExpandedConsentTextBlock, viewModel.ExpandedConsentCopy);
      }

      private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
      {
         Process.Start(e.Uri.ToString());
      }

      private void LoadCopy(TextBlock textBlock, string resourceCopy)
      {
         // replace http:// and https:// with Hyperlink elements

         if (resourceCopy == null)
         {
            return;
         }

         textBlock.Inlines.Clear();
         // Lines are split on Environment.NewLine and joined again with LineBreak elements, with
         // no break after the last line.
         string[] lines = resourceCopy.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
         for (int li = 0; li < lines.Length; ++li)
         {
            string uline = lines[li].ToUpperInvariant();
            // Case-insensitive check. Lines without a URL are added whole; the others are rebuilt
            // word by word on single spaces, e.g. a three-word line with a URL in the middle
            // becomes text, space, hyperlink, space, text.
            if (uline.Contains("HTTP://") || uline.Contains("HTTPS://"))
            {
               string[] words = lines[li].Split(' ');
               for (int wi = 0; wi < words.Length; ++wi)
               {
                  string uword = words[wi].ToUpperInvariant();
                  // Only a word that starts with the scheme becomes a link, so any punctuation
                  // attached to it stays in the link text and the URI.
                  if (uword.StartsWith("HTTP://") || uword.StartsWith("HTTPS://"))
                  {
                     try
                     {
                        Hyperlink hyperlink = new Hyperlink { NavigateUri = new Uri(words[wi]) };
                        hyperlink.Inlines.Add(words[wi]);
                        hyperlink.RequestNavigate += Hyperlink_OnRequestNavigate;
                        textBlock.Inlines.Add(hyperlink);
                     }
                     catch
                     {
                        // A word that cannot be parsed as a URI is kept as plain text.
                        textBlock.Inlines.Add(words[wi]);
                     }
                  }
                  else
                  {
                     textBlock.Inlines.Add(words[wi]);
                  }

                  if (wi < words.Length - 1)
                  {
                     textBlock.Inlines.Add(" ");
                  }
               }
            }
            else
            {
               textBlock.Inlines.Add(lines[li]);
            }

            if (li < lines.Length - 1)
            {
               textBlock.Inlines.Add(new LineBreak());
            }
         }
      }
   }
}
