using System.Windows;

namespace EllaDex
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // DataContext is assigned by the creator of this window.
            InitializeComponent();
            // NOTE : La création du ViewModel et le DataContext sont maintenant gérés dans App.xaml.cs
            //        pour assurer que le ViewModel est résolu à partir du scope persistant de l'application principale.
        }
    }
}
