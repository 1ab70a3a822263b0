/*
 * Code-behind whose only job is loading this control's XAML layout.
 */
using System.Windows.Controls;

namespace EllaDex.Views
{
    public partial class DevisView : UserControl
    {
        public DevisView()
        {
            InitializeComponent();
        }
    }
}
