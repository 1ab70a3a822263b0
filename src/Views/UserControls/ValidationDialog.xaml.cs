using System.Windows.Controls;

namespace EllaDex.Views.UserControls
{
    /// <summary>
    /// Logique d'interaction pour ValidationDialog.xaml
    /// </summary>
    public partial class ValidationDialog : UserControl
    {
        public ValidationDialog()
        {
            // All behaviour is declared in the XAML loaded here.
            InitializeComponent();
        }
    }
}
