using System.Windows;
using System.Windows.Controls;
using EllaDex.ViewModels; // Pour accéder à FactureViewModel

namespace EllaDex.Views
{
    public partial class FactureView : UserControl
    {
        public FactureView()
        {
            InitializeComponent();
            // Appeler la méthode InitializeAsync du ViewModel quand la vue est chargée
            this.Loaded += FactureView_Loaded;
            // Un nouveau FactureViewModel peut être affiché dans cette même vue, sans nouveau Loaded
            this.DataContextChanged += (sender, e) => { if (IsLoaded) FactureView_Loaded(sender, new RoutedEventArgs()); };
        }

        // Méthode FactureView_Loaded pour appeler InitializeAsync du ViewModel
        private async void FactureView_Loaded(object sender, RoutedEventArgs e)
        {
            // S'assurer que le DataContext est bien le FactureViewModel
            if (DataContext is FactureViewModel viewModel)
            {
                // Loaded fires again each time the view is reattached to the visual tree, so
                // InitializeAsync can run more than once.
                await viewModel.InitializeAsync(); // Appeler la méthode d'initialisation du ViewModel
            }
        }
    }
}
