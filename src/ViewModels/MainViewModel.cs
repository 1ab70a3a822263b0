/*
 * Shell view model that holds the active page view model and swaps it when NavigateCommand
 * receives a page key, resolving each page from the dependency injection container. Empty or
 * unknown keys fall back to the Home page. Logout only raises the RequestLogout callback supplied
 * by the owner.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using EllaDex.ViewModels;

namespace EllaDex.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Assigned by the owner; while null, Logout has no effect.
    /// </summary>
    public Action? RequestLogout { get; set; }
    /// <summary>
    /// The generated CurrentViewModel property raises change notification, so a bound view can swap
    /// its content.
    /// </summary>
    [ObservableProperty]
    private BaseViewModel _currentViewModel;
    private readonly IServiceProvider _serviceProvider;

    public ICommand NavigateCommand { get; }

    public MainViewModel(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // Sets the backing field directly, so no change notification fires during construction.
        _currentViewModel = _serviceProvider.GetRequiredService<HomeViewModel>();
        NavigateCommand = new RelayCommand<string>(Navigate);
    }

    private void Navigate(string viewName)
    {
        // Both null and "" map to Home, matching the default branch.
        if (string.IsNullOrEmpty(viewName)) viewName = "Home";

        switch (viewName)
        {
            // Whether a visit reuses an instance or gets a new one depends on how each view model
            // is registered.
            case "Home": CurrentViewModel = _serviceProvider.GetRequiredService<HomeViewModel>(); break;
            case "Clients": CurrentViewModel = _serviceProvider.GetRequiredService<ClientViewModel>(); break;
            case "ProduitsServices": CurrentViewModel = _serviceProvider.GetRequiredService<ProduitServiceViewModel>(); break;
            case "Devis": CurrentViewModel = _serviceProvider.GetRequiredService<DevisViewModel>(); break;
            case "Factures": CurrentViewModel = _serviceProvider.GetRequiredService<FactureViewModel>(); break;
            case "Comptabilite": CurrentViewModel = _serviceProvider.GetRequiredService<ComptabiliteViewModel>(); break;
            case "Parametres": CurrentViewModel = _serviceProvider.GetRequiredService<ParametresViewModel>(); break;
            default: CurrentViewModel = _serviceProvider.GetRequiredService<HomeViewModel>(); break;
        }
    }
    /// <summary>
    /// Generates LogoutCommand, which wraps this method.
    /// </summary>
    [RelayCommand]
    private async Task Logout()
    {
        // On déclenche l'événement de déconnexion
        RequestLogout?.Invoke();
        // Already completed, so the method runs synchronously.
        await Task.CompletedTask;
    }
}
