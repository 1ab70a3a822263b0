/*
 * Loads the client view's XAML layout, with no other logic here.
 */
using EllaDex.ViewModels;
using System.Windows.Controls;

namespace EllaDex.Views
{
    public partial class ClientView : UserControl
    {
        public ClientView()
        {
            InitializeComponent();
        }
    }
}
