/*
 * When the view loads, reads the RTF file whose path is the view model's TexteAide into the help
 * rich text box.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EllaDex.ViewModels;

namespace EllaDex.Views
{
    public partial class ParametresView : UserControl
    {
        public ParametresView()
        {
            InitializeComponent();
            this.Loaded += ParametresView_Loaded;
        }

        // Affiche le fichier d'aide (TexteAide) dans l'onglet Aide
        private void ParametresView_Loaded(object sender, RoutedEventArgs e)
        {
            // If the path is null or the file does not exist, the box keeps its XAML content.
            if (DataContext is ParametresViewModel viewModel && File.Exists(viewModel.TexteAide))
            {
                using var stream = File.OpenRead(viewModel.TexteAide);
                var document = HelpRichTextBox.Document;
                // The range covers the whole document, so its old content is replaced.
                new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Rtf);
            }
        }
    }
}
