/*
 * When the view loads, clears the product or service selection, then selects the first filtered
 * item through the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using EllaDex.ViewModels;

namespace EllaDex.Views
{
    public partial class ProduitServiceView : UserControl
    {
        public ProduitServiceView()
        {
            InitializeComponent();
            this.Loaded += ProduitServiceView_Loaded;
        }

        private void ProduitServiceView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ProduitServiceViewModel;
            if (vm != null)
            {
                // This reset happens right away, while the first item is picked in a callback
                // queued on the dispatcher after the Loaded handler returns.
                vm.SelectedProduitService = null;
                // Sélectionner le premier élément une fois la vue chargée
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A null or empty list leaves the selection null.
                    if (vm.FilteredProduitsServices != null && vm.FilteredProduitsServices.Count > 0)
                    {
                        vm.SelectedProduitService = vm.FilteredProduitsServices[0];
                    }
                }), DispatcherPriority.Normal);
            }
        }
    }
}
