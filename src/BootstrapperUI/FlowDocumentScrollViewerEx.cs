/*
 * Adds an extension method that shows an RTF file in a FlowDocumentScrollViewer: it parses the
 * file into a scratch RichTextBox document, then copies that content into the viewer's document as
 * a XAML package.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BootstrapperUI
{
    public static class FlowDocumentScrollViewerEx
    {
        public static bool ReadFromFile(this FlowDocumentScrollViewer fDoc, string rtfFilePath)
        {
            var richTextBox = new RichTextBox();
            richTextBox.Document = new FlowDocument();
            // empty the element
            fDoc.Document = new FlowDocument();

            TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            // A missing file returns false, but the viewer has already been emptied above.
            if (File.Exists(rtfFilePath) == false) return false;
            using (FileStream fs = new FileStream(rtfFilePath, FileMode.Open, FileAccess.Read))
            {
                textRange.Load(fs, DataFormats.Rtf);
                fs.Close();
            }
            MemoryStream ms = new MemoryStream();
            // An in-memory XamlPackage carries the parsed content from the scratch document into
            // the viewer's fresh document.
            textRange.Save(ms, DataFormats.XamlPackage);
            ms.Position = 0;
            var xfRange = new TextRange(fDoc.Document.ContentStart, fDoc.Document.ContentEnd);
            xfRange.Load(ms, DataFormats.XamlPackage);
            return true;
        }
    }
}
