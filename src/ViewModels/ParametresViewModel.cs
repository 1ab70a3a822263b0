/*
 * Backs the settings screen. It edits one shared settings object through wrapper properties and
 * edits the quote and invoice models, which load and save on their own. Its commands save or
 * reload these models, pack settings, templates, logos and databases into zip files built in
 * temporary folders, and import logos, templates, settings files or a database. The update flow
 * runs in two steps: CheckForUpdates downloads a package and sets IsUpdateDownloaded, and that
 * flag enables InstallUpdate and disables CheckForUpdates again. Importing a database, installing
 * an update and importing predefined settings each start another process and then shut the
 * application down.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Win32;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EllaDex.Data;
using EllaDex.Models;
using EllaDex.Helpers;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text.Json;
using System.Collections.ObjectModel;
using System.Reflection;

namespace EllaDex.ViewModels
{
    public partial class ParametresViewModel : BaseViewModel
    {
        #region Champs Privés & Services
        /// <summary>
        /// Database context used only to close and reopen its connection around the database file
        /// copies in ExportAll and ExportDatabase.
        /// </summary>
        private readonly AppDbContext _context;
        /// <summary>
        /// The settings instance every wrapper property reads and writes. Cancel replaces it with a
        /// fresh copy from disk, so its values must always be read through this field and never
        /// cached.
        /// </summary>
        private SoftSettingsModel _softSettings;
        /// <summary>
        /// Set by CheckForUpdates once the download has finished and read by InstallUpdate. It
        /// stays empty until a download succeeds.
        /// </summary>
        private string _downloadedUpdateZipPath = string.Empty;
        /// <summary>
        /// Version text taken from the update manifest. It is only used to build status messages.
        /// </summary>
        private string _latestVersionAvailable = string.Empty;

        /// <summary>
        /// Starts as the running version, for example "Version de l'application 1.4.2", and is
        /// later overwritten by each update step.
        /// </summary>
        [ObservableProperty]
        private string _updateStatusMessage;
        /// <summary>
        /// Switching this flag re-evaluates both update commands: true enables installation and
        /// disables checking, false does the reverse.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(InstallUpdateCommand))] // Notifie la commande d'installation
        [NotifyCanExecuteChangedFor(nameof(CheckForUpdatesCommand))] // Notifie la commande de vérification
        private bool _isUpdateDownloaded;

        // Modèles de devis et facture
        private DevisModel _devis;
        private FactureModel _facture;
        #endregion

        #region Propriétés Observables
        [ObservableProperty] private string _emailAide = "support@editeur.example";
        [ObservableProperty] private string _telephoneAide = "+33 1 00 00 00 00";
        /// <summary>
        /// Holds the full path of the help file beside the executable, not the help text itself.
        /// </summary>
        [ObservableProperty] private string _texteAide = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help.rtf");
        [ObservableProperty] private string _searchAideQuery = string.Empty;
        [ObservableProperty] private string _exportStatusMessage = string.Empty;
        [ObservableProperty] private string _importStatusMessage = string.Empty;
        /// <summary>
        /// Set together with every update status message: blue while checking, orange while
        /// downloading or preparing, green on success and red on failure.
        /// </summary>
        [ObservableProperty] private SolidColorBrush _updateStatusColor = new SolidColorBrush(Colors.Black);
        [ObservableProperty] private string _predefinedSettingsStatusMessage = string.Empty;
        [ObservableProperty] private ObservableCollection<string> _availableThemes = new() { "Clair", "Sombre", "Bleu" };
        [ObservableProperty] private ObservableCollection<string> _availableLanguages = new() { "Français", "English" };
        /// <summary>
        /// These strings must match the literals compared in UpdateSelectedTemplateForType and
        /// OnSelectedTemplateForTypeChanged. A renamed entry would no longer pick or store any
        /// template.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> _documentTypes = new() { "Devis", "Facture" };
        /// <summary>
        /// Filled by LoadAvailableTemplates, which clears and refills it in place so bound controls
        /// keep the same collection instance.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> _availableTemplates = new();
        /// <summary>
        /// Each change runs OnSelectedDocumentTypeChanged, which reselects the template for the new
        /// type.
        /// </summary>
        [ObservableProperty] private string _selectedDocumentType;
        /// <summary>
        /// Each change is written back by OnSelectedTemplateForTypeChanged into the quote or
        /// invoice default, depending on SelectedDocumentType.
        /// </summary>
        [ObservableProperty] private string _selectedTemplateForType = string.Empty;
        /// <summary>
        /// Starts from the stored default logo name. ImportLogo updates this value and the settings
        /// together.
        /// </summary>
        [ObservableProperty] private string _selectedLogoFileName = string.Empty;
        /// <summary>
        /// Replacing the instance here raises a notification for SoftSettings only. The wrapper
        /// properties below are not announced unless a caller raises them.
        /// </summary>
        public SoftSettingsModel SoftSettings
        {
            get => _softSettings;
            set { SetProperty(ref _softSettings, value); }
        }

        // Chemin dynamique vers le fichier de paramètres
        private string SoftSettingsJsonPath =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DralaTix",
                "User",
                "Softsettings.json"
            );

        /// <summary>
        /// The SetProperty overload that takes a model compares old and new values, writes through
        /// the lambda into the settings object and notifies only on a real change. Nothing reaches
        /// disk until a save command runs.
        /// </summary>
        public string DefaultBackupPath
        {
            get => _softSettings.DefaultBackupPath;
            set => SetProperty(_softSettings.DefaultBackupPath, value, _softSettings, (s, n) => s.DefaultBackupPath = n);
        }

        /// <summary>
        /// Same pattern as DefaultBackupPath: the value lives in the settings object and is saved
        /// only by a save command.
        /// </summary>
        public string SelectedTheme
        {
            get => _softSettings.SelectedTheme;
            set => SetProperty(_softSettings.SelectedTheme, value, _softSettings, (s, n) => s.SelectedTheme = n);
        }

        /// <summary>
        /// Same pattern as DefaultBackupPath; changing it takes effect only after a save.
        /// </summary>
        public string SelectedLanguage
        {
            get => _softSettings.SelectedLanguage;
            set => SetProperty(_softSettings.SelectedLanguage, value, _softSettings, (s, n) => s.SelectedLanguage = n);
        }

        /// <summary>
        /// Same pattern as DefaultBackupPath, for the notification toggle.
        /// </summary>
        public bool ShowNotifications
        {
            get => _softSettings.ShowNotifications;
            set => SetProperty(_softSettings.ShowNotifications, value, _softSettings, (s, n) => s.ShowNotifications = n);
        }

        // Propriétés pour les modèles de devis et facture
        public DevisModel Devis
        {
            // Plain getter; Save and Cancel work on whatever instance it returns.
            get => _devis;
            set
            {
                // Notifies even when the same instance is assigned again, so reloading the model
                // always refreshes its bindings.
                _devis = value;
                OnPropertyChanged(nameof(Devis));
            }
        }

        public FactureModel Facture
        {
            get => _facture;
            set
            {
                // Same unconditional notification as Devis, so CancelFacture always redraws the
                // invoice fields.
                _facture = value;
                OnPropertyChanged(nameof(Facture));
            }
        }
        #endregion

        #region Constructeurs
        /// <summary>
        /// The order matters. The settings and the document type must be set before the template
        /// steps run, because UpdateSelectedTemplateForType reads both.
        /// </summary>
        public ParametresViewModel(AppDbContext context, SoftSettingsModel softSettings)
        {
            _context = context;
            _softSettings = softSettings; // Initialiser le champ _softSettings
            // Définir la valeur par défaut pour SelectedDocumentType avant d'appeler des méthodes qui en dépendent.
            _selectedDocumentType = DocumentTypes.FirstOrDefault() ?? "Devis";

            // Assigning the backing fields directly raises no change notifications while the
            // object is still being built.
            _searchAideQuery = string.Empty;
            _exportStatusMessage = string.Empty;
            _importStatusMessage = string.Empty;
            _predefinedSettingsStatusMessage = string.Empty;

            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);
            _updateStatusMessage = $"Version de l'application {currentVersion.Major}.{currentVersion.Minor}.{currentVersion.Build}";

            // Initialiser SelectedLogoFileName avec la valeur de _softSettings
            _selectedLogoFileName = _softSettings.DefaultLogoFileName ?? string.Empty;

            // The list must be filled first, because the fallback in UpdateSelectedTemplateForType
            // takes AvailableTemplates.First() when no default is stored.
            LoadAvailableTemplates();
            UpdateSelectedTemplateForType(); // Appelé APRÈS que _softSettings et SelectedDocumentType soient initialisés
            // A missing or unreadable stored model comes back as null here and is replaced by a
            // new default instance.
            _devis = DevisModel.Load() ?? new DevisModel();
            _facture = FactureModel.Load() ?? new FactureModel();
            // Reassigning through the properties raises their change notifications for anything
            // already bound.
            Devis = _devis;
            Facture = _facture;
        }

        // Constructeur sans paramètre pour le designer WPF
        public ParametresViewModel() : this(new AppDbContext(new DbContextOptionsBuilder<AppDbContext>().UseSqlite("Data Source=design_time.db").Options), SoftSettingsModel.LoadFromFile())
        {
            // After the chained constructor has run, the settings are read from file again. The
            // template list, the template selection and both document models are then rebuilt from
            // that fresh instance.
            _softSettings = SoftSettingsModel.LoadFromFile();
            LoadAvailableTemplates();
            UpdateSelectedTemplateForType();
            Devis = DevisModel.Load() ?? new DevisModel();
            Facture = FactureModel.Load() ?? new FactureModel();
        }
        #endregion

        #region Commandes

        /// <summary>
        /// Writes the whole in-memory settings object, including template defaults set by the
        /// selection hooks. A failure is only reported, and the edited values stay in memory.
        /// </summary>
        [RelayCommand]
        private void Save()
        {
            try
            {
                _softSettings.Save();
                MessageBox.Show("Paramètres sauvegardés avec succès ! Veuillez redémarrer le logiciel pour prendre en compte les modifications.",
                                "Sauvegarde réussie", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors de la sauvegarde des paramètres : {ex.Message}",
                                "Erreur de sauvegarde", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            // Swaps in the last saved settings. An empty property name tells WPF that every
            // property changed, so all bindings read the wrapper getters again.
            _softSettings = SoftSettingsModel.LoadFromFile();
            OnPropertyChanged(string.Empty); // Tous les champs relisent le nouveau _softSettings
            MessageBox.Show("Champs restaurés à partir des derniers paramètres enregistrés.", "Annulation", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        [RelayCommand]
        private void SaveDevis()
        {
            try
            {
                // Saves through the model's own Save method, separate from the general settings
                // file.
                Devis.Save();
                MessageBox.Show("Paramètres du devis sauvegardés avec succès ! Veuillez redémarrer le logiciel pour prendre en compte les modifications.",
                                "Sauvegarde réussie", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors de la sauvegarde des paramètres du devis : {ex.Message}",
                                "Erreur de sauvegarde", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void CancelDevis()
        {
            // Discards edits by loading the stored quote model, or a blank one when nothing loads.
            Devis = DevisModel.Load() ?? new DevisModel();
            MessageBox.Show("Champs du devis restaurés à partir des derniers paramètres enregistrés.", "Annulation", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        [RelayCommand]
        private void SaveFacture()
        {
            try
            {
                // Same as SaveDevis, for the invoice model.
                Facture.Save();
                MessageBox.Show("Paramètres de la facture sauvegardés avec succès ! Veuillez redémarrer le logiciel pour prendre en compte les modifications.",
                                "Sauvegarde réussie", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors de la sauvegarde des paramètres de la facture : {ex.Message}",
                                "Erreur de sauvegarde", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void CancelFacture()
        {
            // Same as CancelDevis, for the invoice model.
            Facture = FactureModel.Load() ?? new FactureModel();
            MessageBox.Show("Champs de la facture restaurés à partir des derniers paramètres enregistrés.", "Annulation", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        [RelayCommand]
        private async Task CopyEmail()
        {
            await Task.Yield(); // Une opération asynchrone qui transfère le contrôle au thread manager (hôte)
            // An empty address does nothing and shows no message.
            if (!string.IsNullOrEmpty(EmailAide))
            {
                // Utilisation de la méthode robuste avec paramètres de nouvelle tentative personnalisés
                if (ClipboardHelper.TrySetText(EmailAide, 10, 200)) // 10 tentatives, 200ms entre chaque
                {
                    // TrySetText returned true; a false result shows the warning below instead.
                    MessageBox.Show("L'adresse e-mail a été copiée dans le presse-papiers.", "Copié !", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Impossible de copier l'e-mail dans le presse-papiers. Le presse-papiers est peut-être occupé par une autre application ou une erreur s'est produite de manière persistante.", "Échec de la copie", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        [RelayCommand]
        private async Task CopyPhone()
        {
            await Task.Yield(); // Une opération asynchrone qui transfère le contrôle au thread manager (hôte)
            // Same flow as CopyEmail: an empty number is ignored silently.
            if (!string.IsNullOrEmpty(TelephoneAide))
            {
                // Utilisation de la méthode robuste avec paramètres de nouvelle tentative personnalisés
                if (ClipboardHelper.TrySetText(TelephoneAide, 10, 200)) // 10 tentatives, 200ms entre chaque
                {
                    MessageBox.Show("Le numéro de téléphone a été copié dans le presse-papiers.", "Copié !", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Impossible de copier le numéro de téléphone dans le presse-papiers. Le presse-papiers est peut-être occupé par une autre application ou une erreur s'est produite de manière persistante.", "Échec de la copie", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Builds a full backup in a temporary folder and zips it. The archive holds
        /// Softsettings.json, a Templates tree, a Logos tree and both database files at its root.
        /// Settings, templates and logos are copied before the connection is closed; the database
        /// files are copied while it is closed, and the connection is reopened before zipping.
        /// </summary>
        [RelayCommand]
        private async Task ExportAll()
        {
            try
            {
                var saveDialog = new SaveFileDialog
                {
                    Filter = "Fichier Zip (*.zip)|*.zip",
                    FileName = $"DralaTix_Sauvegarde_Complete_{DateTime.Now:yyyyMMdd_HHmmss}.zip",
                    Title = "Sélectionner l'emplacement de la sauvegarde complète"
                };

                // ShowDialog returns a nullable bool, so a closed or cancelled dialog (false or
                // null) skips the export.
                if (saveDialog.ShowDialog() == true)
                {
                    ExportStatusMessage = "Exportation complète en cours... (Cela peut prendre un moment)";

                    // Chemins source pour la copie des fichiers (avant de créer le répertoire temporaire final)
                    string currentUserDbPath = Path.Combine(AppDbContext.DatabaseBaseDirectory, AppDbContext.CurrentDatabaseFileName);
                    // The second database sits under local application data in a Data folder, with
                    // its file name taken from the settings. If both database names are the same,
                    // the second copy replaces the first in the temporary folder.
                    string privateDbSourcePathForExport = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "DralaTix",
                        "Data",
                        _softSettings.UserDatabaseFileName
                    );
                    
                    // Créer un répertoire temporaire pour la structure d'exportation (Templates, Logos, etc.)
                    string tempExportDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    // A random folder name keeps each export apart from earlier or parallel ones
                    // in the temp folder.
                    Directory.CreateDirectory(tempExportDir);

                    // Copier les paramètres JSON
                    string softSettingsPath = SoftSettingsJsonPath;
                    // A missing settings file is skipped, so the archive may have no settings.
                    if (File.Exists(softSettingsPath))
                    {
                        File.Copy(softSettingsPath, Path.Combine(tempExportDir, "Softsettings.json"), true);
                    }

                    // Copier les templates
                    if (Directory.Exists(_softSettings.TemplatesPath))
                    {
                        // Copies the full tree recursively; a missing templates folder just leaves
                        // Templates out of the archive.
                        CopyDirectory(_softSettings.TemplatesPath, Path.Combine(tempExportDir, "Templates"));
                    }

                    // Copier les logos
                    if (Directory.Exists(_softSettings.LogosPath))
                    {
                        CopyDirectory(_softSettings.LogosPath, Path.Combine(tempExportDir, "Logos"));
                    }

                    // Fermer la connexion avant la copie
                    if (_context != null)
                    {
                        try
                        {
                            // The connection is closed around the file copies. A close or reopen
                            // error is only written to the console, so the export goes on.
                            await _context.Database.CloseConnectionAsync();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Erreur fermeture DB avant copie: {ex.Message}");
                        }
                    }

                    // Copier la base de données utilisateur depuis son emplacement public
                    if (File.Exists(currentUserDbPath))
                    {
                        // Each database file is copied only if it exists, so an archive may hold
                        // one, both or neither.
                        File.Copy(currentUserDbPath, Path.Combine(tempExportDir, AppDbContext.CurrentDatabaseFileName), true);
                    }

                    // Copier la base de données privée depuis son emplacement privé
                    if (File.Exists(privateDbSourcePathForExport))
                    {
                        File.Copy(privateDbSourcePathForExport, Path.Combine(tempExportDir, _softSettings.UserDatabaseFileName), true);
                    }
                    
                    // Réouvrir la connexion après la copie
                    if (_context != null)
                    {
                        try
                        {
                            await _context.Database.OpenConnectionAsync();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Erreur ouverture DB après copie: {ex.Message}");
                        }
                    }

                    // ZipFile.CreateFromDirectory throws if the target file exists, so an existing
                    // file the user chose to replace is deleted first.
                    if (File.Exists(saveDialog.FileName))
                    {
                        File.Delete(saveDialog.FileName);
                    }
                    // Entries are stored relative to the temporary folder, without that folder's
                    // random name.
                    ZipFile.CreateFromDirectory(tempExportDir, saveDialog.FileName);
             
                    // The temporary folder is removed after the archive is written.
                    Directory.Delete(tempExportDir, true);

                    ExportStatusMessage = $"Sauvegarde complète réussie vers : {saveDialog.FileName}";
                }
            }
            catch (Exception ex)
            {
                // Any failure from copying, zipping or deleting ends up here, reported in both the
                // status line and a dialog.
                ExportStatusMessage = $"Erreur lors de la sauvegarde complète : {ex.Message}";
                MessageBox.Show($"Erreur lors de la sauvegarde complète : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Like ExportAll but limited to the two database files. It writes no archive when neither
        /// file exists.
        /// </summary>
        [RelayCommand]
        private async Task ExportDatabase()
        {
            try
            {
                var saveDialog = new SaveFileDialog
                {
                    Filter = "Fichier Zip (*.zip)|*.zip",
                    FileName = $"DralaTix_Databases_{DateTime.Now:yyyyMMdd_HHmmss}.zip",
                    Title = "Sélectionner l'emplacement de la sauvegarde des bases de données"
                };

                if (saveDialog.ShowDialog() == true)
                {
                    ExportStatusMessage = "Exportation des bases de données en cours...";

                    // Chemins source pour la copie des fichiers (avant de créer le répertoire temporaire)
                    string currentUserDbPath = Path.Combine(AppDbContext.DatabaseBaseDirectory, AppDbContext.CurrentDatabaseFileName);
                    string privateDbSourcePathForExport = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "DralaTix",
                        "Data",
                        _softSettings.UserDatabaseFileName
                    );

                    // Créer un répertoire temporaire pour les bases de données
                    string tempDbExportDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    Directory.CreateDirectory(tempDbExportDir);
                    
                    // Becomes true as soon as one database file is copied. It decides whether a
                    // zip is written at all.
                    bool anyDbCopied = false;

                    // Fermer la connexion avant de copier les fichiers
                    if (_context != null)
                    {
                        try
                        {
                            // Same close, copy and reopen sequence as ExportAll; connection errors
                            // are only logged.
                            await _context.Database.CloseConnectionAsync();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Erreur fermeture DB avant copie temp: {ex.Message}");
                        }
                    }

                    // Copier les bases de données actives
                    if (File.Exists(currentUserDbPath))
                    {
                        File.Copy(currentUserDbPath, Path.Combine(tempDbExportDir, AppDbContext.CurrentDatabaseFileName), true);
                        anyDbCopied = true;
                    }
                    if (File.Exists(privateDbSourcePathForExport))
                    {
                        File.Copy(privateDbSourcePathForExport, Path.Combine(tempDbExportDir, _softSettings.UserDatabaseFileName), true);
                        anyDbCopied = true;
                    }

                    // Rouvrir la connexion après la copie
                    if (_context != null)
                    {
                        try
                        {
                            await _context.Database.OpenConnectionAsync();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Erreur ouverture DB après copie temp: {ex.Message}");
                        }
                    }
                    
                    // With no database found the chosen target path is left alone and only the
                    // status message changes.
                    if (anyDbCopied)
                    {
                        if (File.Exists(saveDialog.FileName))
                        {
                            File.Delete(saveDialog.FileName);
                        }
                        // An existing target file was just removed, because this call throws when
                        // the file exists.
                        ZipFile.CreateFromDirectory(tempDbExportDir, saveDialog.FileName);
                        ExportStatusMessage = $"Bases de données exportées avec succès vers : {saveDialog.FileName}";
                    }
                    else
                    {
                        ExportStatusMessage = "Aucune base de données trouvée à exporter.";
                    }
                    
                    // Nettoyer le répertoire temporaire
                    Directory.Delete(tempDbExportDir, true);
                }
            }
            catch (Exception ex)
            {
                ExportStatusMessage = $"Erreur lors de l'exportation des bases de données : {ex.Message}";
                MessageBox.Show($"Erreur lors de l'exportation des bases de données : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Zips the templates folder directly, with no temporary copy.
        /// </summary>
        [RelayCommand]
        private void ExportTemplates()
        {
            try
            {
                var saveDialog = new SaveFileDialog
                {
                    Filter = "Fichier Zip (*.zip)|*.zip",
                    FileName = $"DralaTix_Templates_{DateTime.Now:yyyyMMdd_HHmmss}.zip",
                    Title = "Sélectionner l'emplacement de la sauvegarde des templates"
                };

                if (saveDialog.ShowDialog() == true)
                {
                    ExportStatusMessage = "Exportation des templates en cours...";
                    // This check runs first so a missing folder gives a status message instead of
                    // the exception ZipDirectory would throw.
                    if (Directory.Exists(_softSettings.TemplatesPath))
                    {
                        // ZipDirectory removes an existing file at the target before writing.
                        ZipDirectory(_softSettings.TemplatesPath, saveDialog.FileName);
                        ExportStatusMessage = $"Templates exportés avec succès vers : {saveDialog.FileName}";
                    }
                    else
                    {
                        ExportStatusMessage = "Dossier source des templates introuvable.";
                    }
                }
            }
            catch (Exception ex)
            {
                ExportStatusMessage = $"Erreur lors de l'exportation des templates : {ex.Message}";
                MessageBox.Show($"Erreur lors de l'exportation des templates : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same flow as ExportTemplates, applied to the logos folder.
        /// </summary>
        [RelayCommand]
        private void ExportLogos()
        {
            try
            {
                var saveDialog = new SaveFileDialog
                {
                    Filter = "Fichier Zip (*.zip)|*.zip",
                    FileName = $"DralaTix_Logos_{DateTime.Now:yyyyMMdd_HHmmss}.zip",
                    Title = "Sélectionner l'emplacement de la sauvegarde des logos"
                };

                if (saveDialog.ShowDialog() == true)
                {
                    ExportStatusMessage = "Exportation des logos en cours...";
                    // A missing logos folder only sets a status message and writes no file.
                    if (Directory.Exists(_softSettings.LogosPath))
                    {
                        ZipDirectory(_softSettings.LogosPath, saveDialog.FileName);
                        ExportStatusMessage = $"Logos exportés avec succès vers : {saveDialog.FileName}";
                    }
                    else
                    {
                        ExportStatusMessage = "Dossier source des logos introuvable.";
                    }
                }
            }
            catch (Exception ex)
            {
                ExportStatusMessage = $"Erreur lors de l'exportation du logo : {ex.Message}";
                MessageBox.Show($"Erreur lors de l'exportation du logo : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies the settings file as it is on disk, so unsaved edits in memory are not exported.
        /// </summary>
        [RelayCommand]
        private async Task ExportSettings()
        {
            await Task.Yield(); // Une opération asynchrone qui transfère le contrôle au thread manager (hôte)
            try
            {
                var saveDialog = new SaveFileDialog
                {
                    Filter = "Fichier de paramètres JSON (*.json)|*.json",
                    FileName = "Softsettings.json",
                    Title = "Sélectionner l'emplacement pour exporter les paramètres Softsettings"
                };

                if (saveDialog.ShowDialog() == true)
                {
                    ExportStatusMessage = "Exportation des paramètres Softsettings en cours...";
                    string sourceSettingsFile = SoftSettingsJsonPath;

                    if (File.Exists(sourceSettingsFile))
                    {
                        // The last argument overwrites an existing file at the chosen destination.
                        File.Copy(sourceSettingsFile, saveDialog.FileName, true);
                        ExportStatusMessage = $"Paramètres Softsettings exportés avec succès vers : {saveDialog.FileName}";
                    }
                    else
                    {
                        ExportStatusMessage = "Fichier Softsettings.json introuvable.";
                    }
                }
            }
            catch (Exception ex)
            {
                ExportStatusMessage = $"Erreur lors de l'exportation des paramètres Softsettings : {ex.Message}";
                MessageBox.Show($"Erreur lors de l'exportation des paramètres Softsettings : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Does not copy the database in this process. After confirmation it starts a batch script
        /// with the quoted executable path and the chosen file, then shuts the application down.
        /// </summary>
        [RelayCommand]
        private async Task ImportDatabase()
        {
            try
            {
                var openDialog = new OpenFileDialog
                {
                    Filter = "Fichier de base de données (*.db)|*.db",
                    Title = "Sélectionner le fichier de base de données à importer"
                };

                if (openDialog.ShowDialog() == true)
                {
                    var result = MessageBox.Show("ATTENTION : L'importation de la base de données remplacera toutes les données existantes. Voulez-vous continuer ?",
                                                 "Confirmation de Restauration", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    // Any answer other than Yes leaves everything untouched.
                    if (result == MessageBoxResult.Yes)
                    {
                        string selectedDbPath = openDialog.FileName;
                        // This resolves to the folder that holds the current database file.
                        string currentDbDirectory = Path.GetDirectoryName(Path.Combine(AppDbContext.DatabaseBaseDirectory, AppDbContext.CurrentDatabaseFileName)); // Répertoire de la base de données utilisateur
                        string batScriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts", "databaseimport", "Databaseimport.bat");

                        // The database folder is created if missing before the script starts.
                        if (!Directory.Exists(currentDbDirectory))
                        {
                            Directory.CreateDirectory(currentDbDirectory);
                        }

                        // UseShellExecute lets the .bat file run through the shell. Both arguments
                        // are quoted so paths with spaces stay whole.
                        var startInfo = new ProcessStartInfo
                        {
                            FileName = batScriptPath,
                            Arguments = $"\"{Environment.ProcessPath}\" \"{selectedDbPath}\"",
                            UseShellExecute = true,
                            WindowStyle = ProcessWindowStyle.Normal
                        };
                        Process.Start(startInfo);
                        // Shutdown is requested right after the script starts.
                        System.Windows.Application.Current.Shutdown();
                        await Task.Delay(1); // Résout l'avertissement CS1998
                    }
                }
            }
            catch (Exception ex)
            {
                ImportStatusMessage = $"Erreur lors de l'importation de la base de données : {ex.Message}";
                MessageBox.Show($"Erreur lors de l'importation de la base de données : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies the chosen image into the logos folder under its own file name, replacing a logo
        /// with that name. It then makes it the default and saves the settings at once.
        /// </summary>
        [RelayCommand]
        private void ImportLogo()
        {
            try
            {
                var openDialog = new OpenFileDialog
                {
                    Filter = "Fichiers Images (*.png;*.jpg;*.jpeg;*.gif)|*.png;*.jpg;*.jpeg;*.gif|Tous les fichiers (*.*)|*.*",
                    Title = "Sélectionner un nouveau logo"
                };

                if (openDialog.ShowDialog() == true)
                {
                    ImportStatusMessage = "Importation du logo en cours...";
                    string fileName = Path.GetFileName(openDialog.FileName);
                    // The original file name is kept, for example C:\Images\logo.png becomes
                    // logo.png in LogosPath.
                    string destinationPath = Path.Combine(_softSettings.LogosPath, fileName);

                    // Creates the logos folder if it does not exist yet, so the copy has a target.
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                    File.Copy(openDialog.FileName, destinationPath, true);

                    _softSettings.DefaultLogoFileName = fileName;
                    // Saving here also writes every other unsaved change in the shared settings
                    // object.
                    _softSettings.Save(); // Sauvegarder les paramètres du logo par défaut
                    SelectedLogoFileName = fileName; // S'assurer que la liste déroulante affiche aussi le nouveau logo sélectionné
                    ImportStatusMessage = $"Logo importé et défini comme par défaut : {destinationPath}";
                }
            }
            catch (Exception ex)
            {
                ImportStatusMessage = $"Erreur lors de l'importation du logo : {ex.Message}";
                MessageBox.Show($"Erreur lors de l'importation du logo : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies each selected file into the templates folder, replacing files of the same name,
        /// and then rebuilds the template list.
        /// </summary>
        [RelayCommand]
        private void ImportTemplates()
        {
            try
            {
                var openDialog = new OpenFileDialog
                {
                    Filter = "Fichiers HTML (*.html)|*.html|Tous les fichiers (*.*)|*.*",
                    Multiselect = true,
                    Title = "Sélectionner les templates de documents à importer"
                };

                if (openDialog.ShowDialog() == true)
                {
                    ImportStatusMessage = "Importation des templates en cours...";
                    string destinationDir = _softSettings.TemplatesPath;
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(destinationDir); // S'assurer que le répertoire de destination existe

                    foreach (string sourceFile in openDialog.FileNames)
                    {
                        // Only the file name is kept, so two selected files with the same name end
                        // with the later one in place.
                        string destFile = Path.Combine(destinationDir, Path.GetFileName(sourceFile));
                        // Remplace le fichier s'il existe déjà
                        using (var fileStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var outputFileStream = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // Streams copy in 4096-byte chunks, and only bytesRead bytes are
                            // written each time. A 10,000-byte file becomes 4096 + 4096 + 1808.
                            byte[] buffer = new byte[4096];
                            int bytesRead;
                            while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                outputFileStream.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                    ImportStatusMessage = $"Templates importés avec succès dans : {destinationDir}";
                    // If a copy throws partway, the files copied before it stay in place and this
                    // reload is skipped.
                    LoadAvailableTemplates(); // Recharger la liste après importation
                }
            }
            catch (Exception ex)
            {
                ImportStatusMessage = $"Erreur lors de l'importation des templates : {ex.Message}";
                MessageBox.Show($"Erreur lors de l'importation des templates : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Resets the download flag, fetches the JSON manifest and compares versions. When the
        /// manifest is newer it downloads the package to a fixed temporary zip and sets the flag,
        /// which enables InstallUpdate.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanCheckForUpdates))]
        private async Task CheckForUpdates()
        {
            UpdateStatusMessage = "Vérification des mises à jour...";
            UpdateStatusColor = new SolidColorBrush(Colors.Blue);
            // Clearing the flag first means a failed check cannot leave an earlier download
            // enabled for installation.
            IsUpdateDownloaded = false; // Réinitialiser l'état avant nouvelle vérification

            string updateUrl = "https://updates.editeur.example/dralatix/update/update.json";
            Version currentAppVersion = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);

            try
            {
                using var httpClient = new HttpClient();
                var response = await httpClient.GetStringAsync(updateUrl);
                // A body that is not valid JSON throws here and is handled by the general catch.
                var updateManifest = JsonSerializer.Deserialize<UpdateManifest>(response);

                if (updateManifest == null || string.IsNullOrWhiteSpace(updateManifest.LatestVersion))
                {
                    UpdateStatusMessage = "Manifeste de mise à jour invalide ou version manquante.";
                    UpdateStatusColor = new SolidColorBrush(Colors.Red);
                    return;
                }

                // A malformed version string throws a FormatException, which the general catch
                // reports.
                Version latestVersion = new Version(updateManifest.LatestVersion);

                if (latestVersion > currentAppVersion)
                {
                    _latestVersionAvailable = updateManifest.LatestVersion;
                    UpdateStatusMessage = $"Une nouvelle version ({_latestVersionAvailable}) est disponible. Téléchargement en cours...";
                    UpdateStatusColor = new SolidColorBrush(Colors.Orange);

                    // Télécharger le fichier zip de mise à jour
                    string tempZipPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DralaTix_Update.zip");
                    if (System.IO.File.Exists(tempZipPath))
                    {
                        System.IO.File.Delete(tempZipPath); // Supprimer l'ancien fichier temporaire
                    }

                    // The package is streamed straight to disk rather than loaded into memory.
                    using (var downloadStream = await httpClient.GetStreamAsync(updateManifest.DownloadUrl))
                    using (var fileStream = new System.IO.FileStream(tempZipPath, System.IO.FileMode.Create))
                    {
                        await downloadStream.CopyToAsync(fileStream);
                    }

                    // The path is stored before the flag is raised, so InstallUpdate can use it as
                    // soon as it is enabled.
                    _downloadedUpdateZipPath = tempZipPath;
                    IsUpdateDownloaded = true; // Mettre à jour l'état pour activer l'installation
                    UpdateStatusMessage = $"Mise à jour ({_latestVersionAvailable}) téléchargée. Cliquez sur 'Mettre à jour' pour l'installer.";
                    UpdateStatusColor = new SolidColorBrush(Colors.Green);
                }
                else
                {
                    UpdateStatusMessage = "Votre application est à jour.";
                    UpdateStatusColor = new SolidColorBrush(Colors.Green);
                    IsUpdateDownloaded = false;
                }
            }
            catch (HttpRequestException httpEx)
            {
                // Connection failures only update the status line, with no dialog.
                UpdateStatusMessage = $"Impossible de se connecter au serveur de mise à jour : {httpEx.Message}";
                UpdateStatusColor = new SolidColorBrush(Colors.Red);
                IsUpdateDownloaded = false;
            }
            catch (Exception ex)
            {
                UpdateStatusMessage = $"Erreur lors de la vérification ou du téléchargement de la mise à jour : {ex.Message}";
                UpdateStatusColor = new SolidColorBrush(Colors.Red);
                MessageBox.Show($"Erreur lors de la vérification ou du téléchargement de la mise à jour : {ex.Message}", "Erreur de mise à jour", MessageBoxButton.OK, MessageBoxImage.Error);
                IsUpdateDownloaded = false;
            }
        }

        private bool CanCheckForUpdates()
        {
            // Gates the check command on IsUpdateDownloaded.
            return !IsUpdateDownloaded; // La vérification n'est possible que si aucune mise à jour n'a déjà été téléchargée
        }

        /// <summary>
        /// Hands the downloaded package to an external batch script and closes the application.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanInstallUpdate))]
        private async Task InstallUpdate()
        {
            UpdateStatusMessage = "Préparation de l'installation de la mise à jour...";
            UpdateStatusColor = new SolidColorBrush(Colors.Orange);

            try
            {
                // If the package has been removed since the download, the flag is reset so the
                // check command becomes usable again.
                if (string.IsNullOrEmpty(_downloadedUpdateZipPath) || !System.IO.File.Exists(_downloadedUpdateZipPath))
                {
                    UpdateStatusMessage = "Erreur: Fichier de mise à jour introuvable. Veuillez réessayer de vérifier les mises à jour.";
                    UpdateStatusColor = new SolidColorBrush(Colors.Red);
                    IsUpdateDownloaded = false;
                    return;
                }

                // Chemin vers le script de mise à jour batch
                string updaterScriptPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts", "update", "Update.bat");
                string currentAppPath = Environment.ProcessPath; // Chemin du fichier exécutable en cours d'exécution
                string zipFilePath = _downloadedUpdateZipPath;

                // Entourer les chemins de guillemets s'ils contiennent des espaces
                currentAppPath = $"\"{currentAppPath}\"";
                zipFilePath = $"\"{zipFilePath}\"";

                var startInfo = new ProcessStartInfo
                {
                    FileName = updaterScriptPath,
                    Arguments = $"{currentAppPath} {zipFilePath}",
                    UseShellExecute = true,
                    CreateNoWindow = true
                };
                // The script receives the executable path first and the zip path second.
                Process.Start(startInfo);

                // Fermer l'application actuelle
                System.Windows.Application.Current.Shutdown();
                // Shutdown has only been requested at this point; this delay keeps the method
                // awaitable.
                await Task.Delay(1);
            }
            catch (Exception ex)
            {
                UpdateStatusMessage = $"Erreur lors de l'installation de la mise à jour : {ex.Message}";
                UpdateStatusColor = new SolidColorBrush(Colors.Red);
                MessageBox.Show($"Erreur lors de l'installation de la mise à jour : {ex.Message}", "Erreur de mise à jour", MessageBoxButton.OK, MessageBoxImage.Error);
                // Clearing the flag enables CheckForUpdates again and disables this command.
                IsUpdateDownloaded = false; // En cas d'échec, permettre une nouvelle tentative de vérification
            }
        }

        private bool CanInstallUpdate()
        {
            // Gates installation on a completed download.
            return IsUpdateDownloaded; // L'installation est possible uniquement si une mise à jour a été téléchargée
        }

        /// <summary>
        /// Replaces the settings file with the chosen JSON file, then starts a new instance of the
        /// executable and shuts down the current one.
        /// </summary>
        [RelayCommand]
        private async Task ImportPredefinedSettings()
        {
            await Task.Yield(); // Une opération asynchrone qui transfère le contrôle au thread manager (hôte)
            try
            {
                OpenFileDialog openDialog = new OpenFileDialog
                {
                    Filter = "Fichier de paramètres JSON (*.json)|*.json",
                    Title = "Sélectionner un fichier de paramètres prédéfinis (.json)"
                };

                if (openDialog.ShowDialog() == true)
                {
                    PredefinedSettingsStatusMessage = "Importation des paramètres prédéfinis en cours...";
                    string sourceSettingsFile = openDialog.FileName;
                    string destinationSettingsPath = SoftSettingsJsonPath;

                    string directory = Path.GetDirectoryName(destinationSettingsPath);
                    // The settings folder under local application data is created on first use.
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // The file is copied as is; its content is not read or checked here.
                    File.Copy(sourceSettingsFile, destinationSettingsPath, true);
                    PredefinedSettingsStatusMessage = "Paramètres prédéfinis importés avec succès. L'application va redémarrer pour appliquer les changements.";
                    MessageBox.Show("Paramètres restaurés. L'application va redémarrer pour appliquer les changements.", "Restauration terminée", MessageBoxButton.OK, MessageBoxImage.Information);

                    // Redémarrer l'application
                    Process.Start(Environment.ProcessPath);
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                PredefinedSettingsStatusMessage = $"Erreur lors de l'importation des paramètres prédéfinis : {ex.Message}";
                MessageBox.Show($"Erreur lors de l'importation des paramètres prédéfinis : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void SelectDefaultBackupPath()
        {
            // Only changes the in-memory value through the wrapper property; a save command must
            // still write it.
            var dialog = new Microsoft.Win32.OpenFolderDialog
            {
                Title = "Sélectionner le dossier de sauvegarde par défaut"
            };
            if (dialog.ShowDialog() == true)
            {
                // Going through the property notifies the bound field and updates the settings
                // object.
                DefaultBackupPath = dialog.FolderName;
            }
        }

        [RelayCommand]
        private async Task SaveSettings()
        {
            // Same write as Save, reached from another button.
            await Task.Yield();
            try
            {
                // Sauvegarder les paramètres
                _softSettings.Save();

                MessageBox.Show("Paramètres sauvegardés avec succès ! Veuillez redémarrer le logiciel pour prendre en compte les modifications",
                                "Sauvegarde réussie", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors de la sauvegarde des paramètres : {ex.Message}",
                                "Erreur de sauvegarde", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [RelayCommand]
        private void SaveTemplateSettings()
        {
            try
            {
                // The template defaults are already in the settings object through
                // OnSelectedTemplateForTypeChanged, so saving the whole object stores them.
                _softSettings.Save();
                MessageBox.Show("Paramètres de templates sauvegardés avec succès ! Veuillez redémarrer le logiciel pour prendre en compte les modifications",
                                "Sauvegarde réussie", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors de la sauvegarde des paramètres de templates : {ex.Message}",
                                "Erreur de sauvegarde", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
        #region Méthodes Privées
        /// <summary>
        /// Copies a folder tree recursively and overwrites existing files. A missing source returns
        /// quietly. Logos/a.png and Logos/sub/b.png become destination/a.png and
        /// destination/sub/b.png.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destinationDir)
        {
            var dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists) return;

            // Creates each destination level before its files are copied into it.
            Directory.CreateDirectory(destinationDir);

            foreach (FileInfo file in dir.GetFiles())
            {
                file.CopyTo(Path.Combine(destinationDir, file.Name), true);
            }
            foreach (DirectoryInfo subdir in dir.GetDirectories())
            {
                // Each subfolder recurses with its own matching destination path.
                CopyDirectory(subdir.FullName, Path.Combine(destinationDir, subdir.Name));
            }
        }

        /// <summary>
        /// Zips a folder's contents into a new archive, replacing any existing file. Entries are
        /// relative to the folder, without its own name.
        /// </summary>
        private void ZipDirectory(string sourceDirectory, string destinationZipPath)
        {
            if (!Directory.Exists(sourceDirectory))
            {
                // Throws instead of writing an empty archive; callers check for the folder first
                // or let their catch report it.
                throw new DirectoryNotFoundException($"Le dossier source '{sourceDirectory}' n'existe pas.");
            }

            if (File.Exists(destinationZipPath))
            {
                File.Delete(destinationZipPath); // Supprimer l'ancien zip s'il existe
            }

            ZipFile.CreateFromDirectory(sourceDirectory, destinationZipPath);
        }

        /// <summary>
        /// Builds an archive from a map of source path to entry name. Missing sources are skipped
        /// with a console warning, and files are stored with the fastest compression.
        /// </summary>
        private void ZipFiles(string destinationZipPath, Dictionary<string, string> filesToZip)
        {
            if (File.Exists(destinationZipPath))
            {
                File.Delete(destinationZipPath);
            }

            // Create mode starts an empty archive, which is why any existing file was deleted just
            // before.
            using (var zipArchive = ZipFile.Open(destinationZipPath, ZipArchiveMode.Create))
            {
                foreach (var entry in filesToZip)
                {
                    if (File.Exists(entry.Key))
                    {
                        zipArchive.CreateEntryFromFile(entry.Key, entry.Value, CompressionLevel.Fastest);
                    }
                    else
                    {
                        Console.WriteLine($"Avertissement: Le fichier source '{entry.Key}' n'existe pas et ne sera pas ajouté au zip.");
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the template list from the top level of the templates folder, keeping only
        /// .html names. A missing folder leaves the list empty.
        /// </summary>
        private void LoadAvailableTemplates()
        {
            AvailableTemplates.Clear();
            // Utiliser TemplatesPath du modèle SoftSettingsModel
            if (Directory.Exists(_softSettings.TemplatesPath))
            {
                // Subfolders are not searched, and only names without their path are stored.
                var templates = Directory.GetFiles(_softSettings.TemplatesPath, "*.html")
                                         .Select(Path.GetFileName)
                                         .Where(f => f != null) // Filtrer pour retirer les noms de fichiers nuls, s'ils existent
                                         .ToList();
                foreach (var template in templates)
                {
                    AvailableTemplates.Add(template!); // Utilisation de l'opérateur de pardon nul pour gérer le type string? sans avertissement CS8604
                }
            }
            else
            {
                Console.WriteLine($"Dossier des templates {_softSettings.TemplatesPath} introuvable.");
            }
        }

        /// <summary>
        /// Chooses the template shown for the current document type: the stored default first,
        /// otherwise the first file in the list, and nothing when the list is empty.
        /// </summary>
        private void UpdateSelectedTemplateForType()
        {
            // A type other than "Devis" or "Facture" keeps the previous selection, which then goes
            // through the fallback checks below.
            if (SelectedDocumentType == "Devis")
            {
                // Each assignment also runs OnSelectedTemplateForTypeChanged, which writes the
                // value back into the same default.
                SelectedTemplateForType = _softSettings.DefaultQuoteTemplateFileName;
            }
            else if (SelectedDocumentType == "Facture")
            {
                SelectedTemplateForType = _softSettings.DefaultInvoiceTemplateFileName;
            }

            // Assurer qu'un template est sélectionné s'il y en a dans la liste
            if (string.IsNullOrEmpty(SelectedTemplateForType) && AvailableTemplates.Any())
            {
                SelectedTemplateForType = AvailableTemplates.First();
            }
            else if (!AvailableTemplates.Any())
            {
                // An empty list always clears the selection, even when a default name is stored.
                SelectedTemplateForType = string.Empty;
            }
        }
        #endregion

        #region Property Changed Hooks
        partial void OnSelectedDocumentTypeChanged(string value)
        {
            // Recomputes the template shown after the type switches between quote and invoice.
            UpdateSelectedTemplateForType();
        }

        partial void OnSelectedTemplateForTypeChanged(string value)
        {
            // Stores the chosen template as the default for the active type, in memory only until
            // a save.
            if (_softSettings != null)
            {
                if (SelectedDocumentType == "Devis")
                {
                    _softSettings.DefaultQuoteTemplateFileName = value;
                }
                else if (SelectedDocumentType == "Facture")
                {
                    // Only the invoice default changes here, so a quote default set earlier stays
                    // as it was.
                    _softSettings.DefaultInvoiceTemplateFileName = value;
                }
            }
        }
        #endregion
    }
}
