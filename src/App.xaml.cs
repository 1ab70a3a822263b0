using System;
using System.Runtime.CompilerServices;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32; // Pour la gestion du registre
using System.Runtime.Loader;
using System.Text.Json;
using DinkToPdf;
using DinkToPdf.Contracts;
using EllaDex.Data;
using EllaDex.Models;
using EllaDex.Services;
using EllaDex.ViewModels;
using EllaDex.Views;

namespace EllaDex
{
    public partial class App : System.Windows.Application
    {
        private ServiceProvider _serviceProvider = null!;
        private ServiceProvider? _mainServiceProvider;

        public App()
        {
            var services = new ServiceCollection();
            ConfigureServices(services);
            _serviceProvider = services.BuildServiceProvider();

            // Login, initialisation and main windows are shown one after another, so the app must
            // not end when one closes. Shutdown is always called explicitly.
            ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // --- Écriture conditionnelle du chemin de l'exécutable dans le registre Windows ---
            RegistryManager.WriteExecutablePathConditionallyToRegistry();

            // --- CULTURE FRANÇAISE ---
            var frCulture = new CultureInfo("fr-FR");
            // This is set before any view model or window is created, so every later format uses
            // fr-FR. It only affects the current (UI) thread.
            Thread.CurrentThread.CurrentCulture = frCulture;
            Thread.CurrentThread.CurrentUICulture = frCulture;

            // --- APPLICATION DES MIGRATIONS EF CORE POUR LA BD PRIVÉE AU DÉMARRAGE ---
            using (var scope = _serviceProvider.CreateScope()) // Utilisation du scope principal
            {
                Console.WriteLine("[MigrationScope] Création du scope pour la migration de la base de données.");
                // UserDbContext is transient, so this instance belongs to this scope alone and is
                // disposed with it.
                var userDbContext = scope.ServiceProvider.GetRequiredService<UserDbContext>();

                try
                {
                    // Private.db must be on the latest schema before the login view model reads
                    // from it. On failure the app shuts down and returns, so the login loop is
                    // never queued.
                    userDbContext.Database.Migrate();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur critique lors de la migration de la base de données utilisateurs (Private.db) : {ex.Message}\nL'application va se fermer.",
                                    "Erreur Base de Données", MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown();
                    return;
                }
                Console.WriteLine("[MigrationScope] Dispose du scope de migration.");
            }


            // --- LOGIQUE PRINCIPALE D'AFFICHAGE DE LA FENÊTRE (LOGIN OU MAIN) ---
            // A failure anywhere in the login loop or the main window launch is shown, then the app
            // shuts down, since no window is left to end it.
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    await StartLoginProcessAsync();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur critique : {ex.Message}\nL'application va se fermer.",
                                    "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                    Shutdown();
                }
            });
        }

        private async Task StartLoginProcessAsync()
        {
            if (_serviceProvider == null)
            {
                MessageBox.Show("ServiceProvider est null !", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }

            // Boucle de login/logout persistante
            bool shouldContinueLogin = true;

            // A pass repeats only when the main window reports a logout. Failing or cancelling a
            // login ends the loop.
            while (shouldContinueLogin)
            {
                // 1. CRÉATION DU SCOPE DE CONNEXION (éphémère)
                using (var loginScope = _serviceProvider.CreateScope())
                {
                    Console.WriteLine("[LoginScope] Création du scope de connexion.");
                    // On résout la LoginViewModel DU SCOPE DE CONNEXION (éphémère)
                    var loginViewModel = loginScope.ServiceProvider.GetRequiredService<LoginViewModel>();
                    // Stays on the UI thread, which is required to create and show the window.
                    await loginViewModel.InitializeAsync().ConfigureAwait(true);

                    var loginWindow = new LoginWindow { DataContext = loginViewModel };
                    var loginResult = loginWindow.ShowDialog();

                    // SI CONNEXION RÉUSSIE
                    if (loginResult == true && loginViewModel.IsLoggedIn)
                    {
                        // Le nom d'utilisateur est récupéré AVANT la disposition du scope
                        var username = loginViewModel.AuthenticatedUsername;
                        Console.WriteLine($"[DEBUG App.xaml.cs] Username récupéré APRES auth depuis LoginViewModel : {username}");

                        // 2. LANCEMENT DE LA FENÊTRE PRINCIPALE (avec son propre scope persistant)
                        // LaunchMainWindowAsync retournera true si l'utilisateur a demandé une déconnexion
                        shouldContinueLogin = await LaunchMainWindowAsync(username);
                    }
                    else
                    {
                        Console.WriteLine("[LoginScope] Connexion échouée ou annulée. Fin de l'application.");
                        shouldContinueLogin = false; // Arrêter la boucle
                    }
                    // Le scope de connexion temporaire (loginScope) est disposé ici automatiquement à la fin du using block
                }
            }
            Console.WriteLine("[Global] Fin de boucle de login. Appel à Shutdown().");
            Shutdown(); // Cette déclaration est atteinte uniquement si shouldContinueLogin est faux.
        }

        // Retourne true si déconnexion demandée, false sinon
        private async Task<bool> LaunchMainWindowAsync(string username)
        {
            Console.WriteLine($"[DEBUG App.xaml.cs] Nom d'utilisateur reçu pour AppDbContext : {username}");

            if (_serviceProvider == null)
            {
                MessageBox.Show("ServiceProvider est null lors du lancement de la fenêtre principale !", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Phase d'initialisation avant de lancer MainWindow
            using (var initScope = _serviceProvider.CreateScope())
            {
                Console.WriteLine("[InitScope] Création du scope d'initialisation.");
                // SoftSettingsModel is a root singleton, so this is the same instance used below.
                var settings = initScope.ServiceProvider.GetRequiredService<SoftSettingsModel>();
                var initVM = initScope.ServiceProvider.GetRequiredService<InitializationViewModel>();
                initVM.Initialize(username, settings);

                var initWindow = new InitializationWindow { DataContext = initVM };
                // The initialisation tasks complete before the dialog opens. ShowDialog then
                // blocks until the window is closed.
                await initVM.InitializeApplication().ConfigureAwait(true); // Démarrer les tâches après la création de la VM
                initWindow.ShowDialog(); // Attendre la fin de l'initialisation graphique
                Console.WriteLine("[InitScope] Dispose du scope d'initialisation.");
            }

            // CONSTRUIRE LE NOM DE LA BDD
            var factory = _serviceProvider.GetRequiredService<RuntimeAppDbContextFactory>();
            var softSettings = _serviceProvider.GetRequiredService<SoftSettingsModel>();
            // One database per user, e.g. user "jdoe" gives DatabaseDirectory\jdoe.db.
            string dbFile = Path.Combine(softSettings.DatabaseDirectory, $"{username}.db");
            // This static value is set before the context is created and is shared by every part
            // of the process.
            AppDbContext.CurrentDatabaseFileName = $"{username}.db";
            AppDbContext.DatabaseBaseDirectory = softSettings.DatabaseDirectory;
            var appDbContext = factory.Create(dbFile);
            // The user's schema is migrated before any view model can query it. On failure the
            // context is disposed before the exception goes on.
            try
            {
                await appDbContext.Database.MigrateAsync();
            }
            catch
            {
                appDbContext.Dispose();
                throw;
            }


            // Configuration des services pour le scope de l'application principale (maintenant persistant)
            var mainServices = new ServiceCollection();

            // The converter, settings and navigation service are root instances. Reusing them here
            // keeps one shared instance across successive logins.
            mainServices.AddSingleton(_serviceProvider.GetRequiredService<IConverter>()); // IConverter est singleton

            // Lier l'instance AppDbContext spécifique Main à TOUS les services qui en dépendent dans ce scope.
            // Given through a factory, it is disposed with this container, unlike a given instance.
            mainServices.AddSingleton(_ => appDbContext); // AppDbContext est désormais Singleton dans ce scope

            // Tous vos ViewModels d'application seront maintenant construits avec AppDbContext
            mainServices.AddTransient<HomeViewModel>();
            mainServices.AddTransient<ClientViewModel>();
            mainServices.AddTransient<ProduitServiceViewModel>();
            mainServices.AddTransient<DevisViewModel>();
            mainServices.AddTransient<FactureViewModel>();
            mainServices.AddTransient<ComptabiliteViewModel>();
            mainServices.AddTransient<ParametresViewModel>();
            mainServices.AddTransient<MainViewModel>();

            // Assurez-vous que SoftSettingsModel est une Singleton pour que la même instance soit partagée.
            // C'est déjà enregistré comme singleton dans _serviceProvider, donc il est géré.
            mainServices.AddSingleton(_serviceProvider.GetRequiredService<SoftSettingsModel>());

            // NavigationService doit également être une Singleton
            mainServices.AddSingleton(_serviceProvider.GetRequiredService<INavigationService>()); // Récupérer l'instance existante

            // This is a separate container, not a child scope. It only knows what was registered
            // just above.
            _mainServiceProvider = mainServices.BuildServiceProvider();

            Console.WriteLine("[MainScope] Création du nouveau scope utilisateur avec AppDbContext personnalisé.");
            // NOTE : Le ViewModel principal et la fenêtre principale sont résolus et exécutés DANS CE SCOPE PERSISTANT.
            var mainViewModel = _mainServiceProvider.GetRequiredService<MainViewModel>();
            var mainWindow = new MainWindow { DataContext = mainViewModel };

            // This is captured by the logout callback and read after ShowDialog returns.
            var shouldRestartLogin = false;

            // Gérer la demande de déconnexion
            mainViewModel.RequestLogout = () =>
            {
                // Afficher le message de déconnexion
                MessageBox.Show(
                    "Déconnexion réussie. Retour à la page de connexion.",
                    "Déconnexion",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);

                shouldRestartLogin = true;
                // Ferme la fenêtre actuelle (MainWindow). 
                // Cela permet à `ShowDialog()` de se terminer.
                // Le scope persistant (_mainServiceProvider) est disposé dans l'événement Closed.
                mainWindow.Close();
            };

            // Gérer la fermeture de la fenêtre principale pour disposer le scope
            mainWindow.Closed += (s, e) =>
            {
                Console.WriteLine("[MainScope] Dispose du scope de la fenêtre principale.");
                // Setting the field to null prevents OnExit from disposing the same provider a
                // second time.
                _mainServiceProvider?.Dispose();
                _mainServiceProvider = null; // Important pour réinitialiser le SP
            };

            // Afficher la fenêtre principale et attendre sa fermeture
            mainWindow.ShowDialog();

            // Retourner l'état de demande de déconnexion à StartLoginProcessAsync
            return shouldRestartLogin;
        }

        private void ConfigureServices(IServiceCollection services)
        {
            // Built lazily on first resolution, then cached for the process. A missing file is
            // replaced by written defaults. Unreadable JSON or a null result falls back to
            // defaults without touching the file.
            services.AddSingleton<SoftSettingsModel>(provider =>
            {
                // user settings en fonction de l'os
                string userFolder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "DralaTix", "User");
                string userConfigFile = System.IO.Path.Combine(userFolder, "Softsettings.json");

                // Créer le dossier AppData\Local\DralaTix\User s'il n'existe pas
                if (!Directory.Exists(userFolder))
                    Directory.CreateDirectory(userFolder);

                SoftSettingsModel settings;
                if (File.Exists(userConfigFile))
                {
                    try
                    {
                        settings = JsonSerializer.Deserialize<SoftSettingsModel>(File.ReadAllText(userConfigFile)) ?? new SoftSettingsModel();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Erreur lors du chargement de Softsettings.json : {ex.Message}");
                        settings = new SoftSettingsModel();
                    }
                }
                else
                {
                    var defaultSettings = new SoftSettingsModel();
                    try
                    {
                        var json = JsonSerializer.Serialize(defaultSettings, new JsonSerializerOptions { WriteIndented = true });
                        File.WriteAllText(userConfigFile, json);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Erreur lors de la création de Softsettings.json : {ex.Message}");
                    }
                    // Defaults are returned even if writing the file failed.
                    return defaultSettings;
                }
                return settings;
            });

            // --- Configuration pour le DbContext PARRTAGÉ (Private.db) ---
            var privateDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DralaTix", "Data");
            var privateDbPath = Path.Combine(privateDataPath, "Private.db");

            // SQLite does not create missing folders, so this must exist before any context opens
            // the file.
            if (!Directory.Exists(privateDataPath))
                Directory.CreateDirectory(privateDataPath);

            // Transient: every resolution opens a new context on the same Private.db file.
            services.AddTransient<UserDbContext>(provider =>
            {
                var optionsBuilder = new DbContextOptionsBuilder<UserDbContext>();
                optionsBuilder.UseSqlite($"Data Source={privateDbPath}");
                return new UserDbContext(optionsBuilder.Options);
            });

            // The RuntimeAppDbContextFactory is registered as a Singleton
            services.AddSingleton<RuntimeAppDbContextFactory>();

            // --- Fin Configuration pour le DbContext PARRTAGÉ (Private.db) ---
            services.AddSingleton<IConverter>(new SynchronizedConverter(new PdfTools()));

            services.AddSingleton<INavigationService, NavigationService>();

            // Enregistrement des ViewModels comme Transient
            services.AddTransient<MainViewModel>();
            services.AddTransient<HomeViewModel>();
            services.AddTransient<ClientViewModel>();
            services.AddTransient<ProduitServiceViewModel>();
            services.AddTransient<ComptabiliteViewModel>();
            services.AddTransient<ParametresViewModel>();

            // If the global ServiceProvider must also be able to build LoginViewModel directly

            services.AddTransient<LoginViewModel>();
            services.AddTransient<InitializationViewModel>();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            Console.WriteLine("[Global] Dispose du scope principal et du serviceProvider.");
            // The session container is disposed before the root one, and is skipped if already
            // cleared on close.
            _mainServiceProvider?.Dispose();
            _serviceProvider?.Dispose();
        }
    }
}
