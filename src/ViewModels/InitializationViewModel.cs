/*
 * Runs first-time setup for one user: the caller hands a username and settings to Initialize, then
 * awaits InitializeApplication, which fails at once if that call was skipped. Setup creates the
 * folders, writes the settings file only if it is absent, migrates the database file named after
 * the user, and copies a default logo if none is there yet. ProgressValue and
 * CurrentStepDescription are updated at each step for a view to bind to. Any failure sets an error
 * description and is rethrown to the caller.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using EllaDex.Data;
using EllaDex.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace EllaDex.ViewModels
{
    public partial class InitializationViewModel : BaseViewModel
    {
        /// <summary>
        /// Runs from 0 to 100, going through 20, 40, 70 and 90 as the steps finish.
        /// </summary>
        [ObservableProperty]
        private double _progressValue;

        [ObservableProperty]
        private string _currentStepDescription = string.Empty;

        /// <summary>
        /// A scope is created from this only in step 3, so the context factory and the context live
        /// just for the migration.
        /// </summary>
        private readonly IServiceScopeFactory _scopeFactory;
        private SoftSettingsModel _softSettings; // Référence au modèle de paramètres logiciels
        private string _username; // Référence au nom d'utilisateur

        public InitializationViewModel(IServiceScopeFactory scopeFactory)
        {
            _scopeFactory = scopeFactory;
        }

        /// <summary>
        /// Méthode spécifique pour recevoir des paramètres avant l'exécution de InitializeApplication.
        /// </summary>
        public void Initialize(string username, SoftSettingsModel softSettings)
        {
            // Both values must be set here before InitializeApplication runs, or that method
            // throws.
            _username = username;
            _softSettings = softSettings;
        }

        /// <summary>
        /// Exécute les tâches d'initialisation de l'application.
        /// Cette méthode est le point d'entrée principal exécuté par la vue InitializationWindow.
        /// </summary>
        public async Task InitializeApplication()
        {
            // Enforces the call order: Initialize first, then InitializeApplication.
            if (_softSettings == null || _username == null)
            {
                throw new InvalidOperationException("Le ViewModel n'a pas été initialisé correctement. Les paramètres ou le nom d'utilisateur sont manquants.");
            }

            ProgressValue = 0;
            CurrentStepDescription = "Démarrage de l'initialisation...";

            try
            {
                // --- Étape 1 : Création des dossiers de l'application ---
                CurrentStepDescription = "Création des dossiers de l'application...";
                // After this await the method may continue on a thread-pool thread, so the later
                // property updates are not guaranteed to come from the calling thread.
                await Task.Delay(100).ConfigureAwait(false);
                var appDataDralaTix = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DralaTix");
                var dralaTixUserSettingsDir = Path.Combine(appDataDralaTix, "User");

                Directory.CreateDirectory(appDataDralaTix);
                // These three paths come from the passed settings, not from the DralaTix folder,
                // so they can point anywhere.
                Directory.CreateDirectory(_softSettings.TemplatesPath);
                Directory.CreateDirectory(_softSettings.LogosPath);
                Directory.CreateDirectory(_softSettings.DatabaseDirectory);
                Directory.CreateDirectory(dralaTixUserSettingsDir);
                ProgressValue = 20;

                // --- Étape 2 : Chargement ou création des paramètres ---
                CurrentStepDescription = "Chargement/Création des paramètres logiciels...";
                await Task.Delay(100).ConfigureAwait(false);
                var softsettingsPath = Path.Combine(dralaTixUserSettingsDir, "Softsettings.json");
                // An existing file is never overwritten, so the passed settings are only saved on
                // the first run and later changes on disk are kept.
                if (!File.Exists(softsettingsPath))
                {
                    var jsonOptions = new JsonSerializerOptions { WriteIndented = true };
                    string jsonString = JsonSerializer.Serialize(_softSettings, jsonOptions);
                    await File.WriteAllTextAsync(softsettingsPath, jsonString);
                }
                ProgressValue = 40;

                // --- Étape 3 : Migration de la base de données ---
                CurrentStepDescription = $"Initialisation de la base de données ({_username}.db)...";
                await Task.Delay(100).ConfigureAwait(false);

                // For username "alice" and database directory D this gives D/alice.db, one
                // database per user.
                string dbPath = Path.Combine(_softSettings.DatabaseDirectory, $"{_username}.db");

                // The scope and context are disposed when this block ends, on success or failure.
                using var scope = _scopeFactory.CreateScope();
                // Resolved from the scope; Create builds a context for the given path rather than
                // a fixed connection.
                var contextFactory = scope.ServiceProvider.GetRequiredService<RuntimeAppDbContextFactory>();
                using var context = contextFactory.Create(dbPath);
                // Exécution de la migration en attendant le résultat
                await context.Database.MigrateAsync();
                ProgressValue = 70;

                // --- Étape 4 : Copie des assets par défaut ---
                CurrentStepDescription = "Copie des assets par défaut...";
                await Task.Delay(100).ConfigureAwait(false);
                string defaultLogoSource = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Images", "Logo.jpeg");
                string defaultLogoDestination = Path.Combine(_softSettings.LogosPath, "Logo.jpeg");

                // Copies only when the bundled logo exists and the destination is missing, so a
                // logo already in LogosPath is left untouched.
                if (File.Exists(defaultLogoSource) && !File.Exists(defaultLogoDestination))
                {
                    File.Copy(defaultLogoSource, defaultLogoDestination, true);
                }
                ProgressValue = 90;

                CurrentStepDescription = "Initialisation terminée !";
                ProgressValue = 100;
            }
            catch (Exception ex)
            {
                // The error message goes into the bound description before the rethrow.
                CurrentStepDescription = "Erreur critique lors de l'initialisation : " + ex.Message;
                Console.WriteLine($"Initialization Error: {ex}");
                // A bare throw keeps the original stack trace, so the caller sees the real
                // failure.
                throw;
            }
        }

        /// <summary>
        /// Copies every file in sourceDir into destinationDir, overwriting files with the same
        /// name, then repeats this for each subfolder. It returns without doing anything if the
        /// source folder does not exist.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destinationDir)
        {
            var dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists) return;
            Directory.CreateDirectory(destinationDir);
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(destinationDir, file.Name);
                file.CopyTo(targetFilePath, true);
            }
            // Each subfolder gets a same-named folder under the destination, and the recursion
            // goes as deep as the source tree.
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                string newDestinationDir = Path.Combine(destinationDir, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir);
            }
        }
    }
}
