using System.Windows.Controls;

namespace EllaDex.Views
{
    public partial class ParametresView : UserControl
    {
        public ParametresView()
        {
            // All behaviour is declared in the XAML loaded here.
            InitializeComponent();
        }
    }
}
