using EllaDex.Views;
using System.Windows;

namespace EllaDex.Services
{
    /// <summary>
    /// Service de navigation pour permettre la navigation entre les vues
    /// sans couplage direct entre les ViewModels et les Views.
    /// </summary>
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Each method closes the current MainWindow first, so one must already exist; a null
        /// MainWindow throws before the new window is created.
        /// </summary>
        public void NavigateToMain()
        {
            // Fermer la fenêtre actuelle (Login)
            Application.Current.MainWindow.Close();

            // Créer et afficher la fenêtre principale
            Application.Current.MainWindow = new MainWindow();
            // The new window becomes MainWindow before Show, so the next navigation closes this
            // one.
            Application.Current.MainWindow.Show();
        }

        public void NavigateToLogin()
        {
            // Fermer la fenêtre principale actuelle
            Application.Current.MainWindow.Close();

            // Créer et afficher la fenêtre de connexion
            Application.Current.MainWindow = new LoginWindow();
            Application.Current.MainWindow.Show();
        }
    }
}
