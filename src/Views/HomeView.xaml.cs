/*
 * Code-behind that just builds this control's XAML-declared content.
 */
using System.Windows.Controls;

namespace EllaDex.Views
{
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
