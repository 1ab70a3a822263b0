/*
 * Startup window that, once loaded, runs its InitializationViewModel's initialization and closes
 * itself when that succeeds. If the initialization throws, or the data context is another type,
 * the error is shown in a message box and the whole application shuts down.
 */
using System;
using System.Windows;
using EllaDex.ViewModels;

namespace EllaDex.Views
{
    public partial class InitializationWindow : Window
    {
        public InitializationWindow()
        {
            InitializeComponent();
            // The work starts on Loaded, so the DataContext must be assigned before the window is
            // shown.
            this.Loaded += InitializationWindow_Loaded;
        }

        private async void InitializationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is InitializationViewModel viewModel)
            {
                try
                {
                    // Attend la fin de l'initialisation définie dans le ViewModel
                    await viewModel.InitializeApplication();
                    // Reached only if InitializeApplication completed without throwing.
                    this.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Une erreur est survenue lors de l'initialisation : {ex.Message}\nL'application va se fermer.", "Erreur d'initialisation", MessageBoxButton.OK, MessageBoxImage.Error);
                    Application.Current.Shutdown();
                }
            }
            else
            {
                MessageBox.Show("Erreur : Le DataContext de la fenêtre d'initialisation n'est pas InitializationViewModel. Vérifiez la configuration de l'injection de dépendances.", "Erreur de Configuration", MessageBoxButton.OK, MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
        }
    }
}
