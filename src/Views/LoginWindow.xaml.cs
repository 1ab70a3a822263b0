using System.Windows;
using System.Diagnostics;
using EllaDex.ViewModels;
using System.Windows.Input;
using System.Windows.Navigation;
using System; // pour Console.WriteLine et Action
using System.Windows.Controls; // pour PasswordBox et ComboBox

namespace EllaDex.Views
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            // S'abonner à la méthode Loaded de la fenêtre
            this.Loaded += LoginWindow_Loaded;
            // Gérer le changement de DataContext pour s'abonner au PasswordChanged et RequestCloseDialog
            DataContextChanged += LoginWindow_DataContextChanged;
            this.KeyDown += LoginWindow_KeyDown;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true for a URL to open in the default browser. Otherwise
            // Process.Start treats it as an executable path.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marks the event handled so the Hyperlink does not try to navigate itself.
            e.Handled = true;
        }

        private void LoginWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is LoginViewModel oldViewModel)
            {
                // Clearing the delegate stops the old view model from closing this window.
                oldViewModel.RequestCloseDialog = null; // Déconnecter l'action
                PasswordBox.PasswordChanged -= PasswordBox_PasswordChanged;
                if (PasswordBoxInitialUser != null)
                {
                    PasswordBoxInitialUser.PasswordChanged -= PasswordBox_PasswordChanged;
                }
            }
            if (e.NewValue is LoginViewModel newViewModel)
            {
                // S'abonner au PasswordBox de l'écran de connexion normal
                if (PasswordBox != null)
                {
                    // Removing before adding keeps a single subscription when DataContext is set
                    // repeatedly.
                    PasswordBox.PasswordChanged -= PasswordBox_PasswordChanged; // S'assurer qu'il n'y a pas de doublons
                    PasswordBox.PasswordChanged += PasswordBox_PasswordChanged;
                }
                
                // S'abonner au PasswordBox de l'écran de création du premier utilisateur
                if (PasswordBoxInitialUser != null)
                {
                    PasswordBoxInitialUser.PasswordChanged -= PasswordBox_PasswordChanged;
                    PasswordBoxInitialUser.PasswordChanged += PasswordBox_PasswordChanged;
                }

                // Connecter l'action sur le thread UI
                newViewModel.RequestCloseDialog = () =>
                {
                    // Exécute la fermeture sur le thread UI où "this" (la fenêtre) a son affinité.
                    this.Dispatcher.Invoke(() =>
                    {
                        // S'assurer que le ComboBox a bien mis à jour sa source avant de fermer
                        ComboBoxUsername?.GetBindingExpression(System.Windows.Controls.ComboBox.TextProperty)?.UpdateSource();
                        
                        Console.WriteLine($"[DEBUG LoginWindow.xaml.cs] Username AVANT fermeture fenêtre : {newViewModel.Username}");

                        // DialogResult can only be set when the window was opened with ShowDialog;
                        // otherwise it throws.
                        DialogResult = true; // Mettre DialogResult à true
                        Close(); // Fermer la fenêtre
                    });
                };
            }
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // S'assurer que le LoginViewModel existe et forcer la mise à jour de la source du ComboBox.Text
            if (DataContext is LoginViewModel viewModel)
            {
                // Forcer la mise à jour de la source pour ComboBoxUsername (qui lie son Text à Username)
                var bindingExpression = ComboBoxUsername?.GetBindingExpression(System.Windows.Controls.ComboBox.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                }
                // Runs once when the window loads, so Username starts from whatever text the
                // ComboBox already shows.
                Console.WriteLine($"[LoginWindow.xaml.cs] Forçage de ComboBox.Text -> Username: '{viewModel.Username}'");
            }
        }
        
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is LoginViewModel viewModel)
            {
                // PasswordBox.Password cannot be bound, so it is copied on every change. Both
                // boxes share this handler, and sender tells them apart.
                viewModel.Password = ((PasswordBox)sender).Password;
            }
        }

        private void LoginWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (DataContext is LoginViewModel viewModel)
                {
                    // Enter runs only the first applicable step: initial user, then product key,
                    // then login. If that command cannot execute, the key stays unhandled.
                    if (viewModel.NeedsInitialUserCreation)
                    {
                        if (viewModel.CreateInitialUserCommand.CanExecute(null))
                        {
                            viewModel.CreateInitialUserCommand.Execute(null);
                            e.Handled = true;
                        }
                    }
                    else if (viewModel.IsProductKeyValidationNeeded)
                    {
                        if (viewModel.ValidateProductKeyCommand.CanExecute(null))
                        {
                            viewModel.ValidateProductKeyCommand.Execute(null);
                            e.Handled = true;
                        }
                    }
                    else if (viewModel.IsLoginSectionVisible)
                    {
                        // S'assurer que le ComboBox a bien mis à jour sa source avant de valider la connexion si Enter est pressé
                        ComboBoxUsername?.GetBindingExpression(System.Windows.Controls.ComboBox.TextProperty)?.UpdateSource();
                        if (viewModel.AuthenticateCommand.CanExecute(null))
                        {
                            viewModel.AuthenticateCommand.Execute(null);
                            e.Handled = true;
                        }
                    }
                }
            }
        }
    }
}
