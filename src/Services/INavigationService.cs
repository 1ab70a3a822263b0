/*
 * Moves the application to its main view or its login view.
 */
namespace EllaDex.Services
{
    public interface INavigationService
    {
        void NavigateToMain();
        void NavigateToLogin();
    }
}
