/*
 * Backs an accounting screen: it loads received invoices from the database into a master list,
 * filters that list into a displayed one, and computes monthly and fiscal-year totals of emitted
 * and received invoices and their difference. The add and edit commands copy an attached file into
 * a local folder and save through the shared database context, then recompute totals and refilter.
 * Received-invoice totals are read from the in-memory list, so that list has to be loaded before
 * any totals are computed. Export builds a report workbook, invoice files and copies of received
 * files in a temporary folder, zips it, and moves the zip to a path the user picks. The
 * fiscal-year start comes from the settings file and is written back to it on each change.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EllaDex.Data;
using EllaDex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using ClosedXML.Excel;
using DinkToPdf;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;

namespace EllaDex.ViewModels
{
    public partial class ComptabiliteViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared database context. Adds, updates and deletes in this class are queued in its
        /// change tracker, and a single SaveChanges call commits whatever is pending.
        /// </summary>
        private readonly AppDbContext _context;
        /// <summary>
        /// Settings read from file once. Only the fiscal-year start is used here, and each change
        /// to it is saved back to the file.
        /// </summary>
        private SoftSettingsModel _settings;

        // Propriétés pour le résumé comptable
        [ObservableProperty]
        private decimal _totalFacturesEmisesMois;

        /// <summary>
        /// Emitted-invoice total (TotalTTC) from the stored fiscal-year start up to one year later,
        /// excluded.
        /// </summary>
        [ObservableProperty]
        private decimal _totalFacturesEmisesAnnee;

        /// <summary>
        /// Received-invoice total for the current calendar month, summed from the in-memory list
        /// rather than from a database query.
        /// </summary>
        [ObservableProperty]
        private decimal _totalFacturesRecuesMois;

        /// <summary>
        /// Received-invoice total for the fiscal year, also summed from the in-memory list.
        /// </summary>
        [ObservableProperty]
        private decimal _totalFacturesRecuesAnnee;

        /// <summary>
        /// Net monthly figure, emitted minus received. It goes negative when received invoices
        /// exceed emitted ones.
        /// </summary>
        [ObservableProperty]
        private decimal _cAMois;

        [ObservableProperty]
        private decimal _cAAnnee;

        // Propriétés pour la gestion des factures reçues
        [ObservableProperty]
        private bool _isFactureRecueFormVisible;

        /// <summary>
        /// Amount typed in the form. Validation rejects zero and negative values.
        /// </summary>
        [ObservableProperty]
        private decimal _montantFactureRecue;

        /// <summary>
        /// Invoice date entered in the form. It also gives the date part of the name under which
        /// the attached file is stored.
        /// </summary>
        [ObservableProperty]
        private DateTime _dateFactureRecue = DateTime.Today;

        /// <summary>
        /// Reference typed in the form. Validation rejects an empty or whitespace-only value.
        /// </summary>
        [ObservableProperty]
        private string _referenceFactureRecue = string.Empty;

        /// <summary>
        /// Path picked by the import command. It stays a source path until validation copies the
        /// file, and the record then stores the path of the copy.
        /// </summary>
        [ObservableProperty]
        private string _cheminFichierFactureRecue = string.Empty;

        /// <summary>
        /// File name shown in the form. After a successful copy it is replaced by the generated
        /// name of the stored copy.
        /// </summary>
        [ObservableProperty]
        private string _nomFichierFactureRecue = string.Empty;
        
        /// <summary>
        /// Master list loaded from the database. It feeds filtering, the received totals, the
        /// report and the export, and is never replaced, only edited in place.
        /// </summary>
        public ObservableCollection<FactureRecue> FacturesRecues { get; set; } = new ObservableCollection<FactureRecue>();

        /// <summary>
        /// Displayed list. Each filter pass assigns a new instance so bound views pick up the
        /// change.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<FactureRecue> _filteredFacturesRecues = new ObservableCollection<FactureRecue>();

        [ObservableProperty]
        private string _searchFactureRecueText = string.Empty;

        /// <summary>
        /// Row selected in the list. When it is non-null at validation, that entity is updated
        /// instead of a new one being created.
        /// </summary>
        [ObservableProperty]
        private FactureRecue? _selectedFactureRecue;

        /// <summary>
        /// True for the whole export run, including while the save dialog is open, and reset in the
        /// finally block.
        /// </summary>
        [ObservableProperty]
        private bool _isExporting;

        /// <summary>
        /// Shows the confirmation popup once the zip has been moved to its destination.
        /// </summary>
        [ObservableProperty]
        private bool _showSaveFileDialog;

        /// <summary>
        /// Set only after the zip has been moved successfully, and read by the command that opens
        /// its folder.
        /// </summary>
        private string _exportedZipFilePath;

        /// <summary>
        /// Fiscal-year start. Each change is saved to the settings file and triggers a
        /// recomputation of the totals.
        /// </summary>
        [ObservableProperty]
        private DateTime _fiscalYearStartDate;

        // Propriétés pour la visionneuse de fichiers
        [ObservableProperty]
        private bool _isViewerVisible;

        /// <summary>
        /// Image shown in the viewer. At most one of this and the PDF path is set at a time.
        /// </summary>
        [ObservableProperty]
        private BitmapImage? _currentImageViewSource;

        /// <summary>
        /// PDF path shown in the viewer. It is empty when the viewer shows an image or is closed.
        /// </summary>
        [ObservableProperty]
        private string _currentPdfFilePath = string.Empty;

        /// <summary>
        /// Loads the settings and the received invoices, computes the totals, then subscribes to
        /// its own property changes to react to search text and fiscal-date edits.
        /// </summary>
        public ComptabiliteViewModel(AppDbContext context) : base()
        {
            _context = context;
            _settings = SoftSettingsModel.LoadFromFile();
            // Writing the backing field raises no change notification, so construction does not
            // save the settings or recompute the totals through the handler.
            _fiscalYearStartDate = _settings.FiscalYearStartDate;

            // Has to run before LoadComptabiliteData, because the received totals are summed from
            // this list. In the reverse order the received totals would be zero.
            LoadFacturesRecues();
            LoadComptabiliteData(); // Charger les données comptables existantes

            // Écoute les changements de propriétés pour la recherche et la date fiscale
            this.PropertyChanged += (s, e) =>
            {
                // Any change to the search text rebuilds the displayed list at once.
                if (e.PropertyName == nameof(SearchFactureRecueText))
                {
                    FilterFacturesRecues();
                }
                else if (e.PropertyName == nameof(FiscalYearStartDate))
                {
                    // The settings file is written before the totals are recomputed with the new
                    // start date.
                    _settings.FiscalYearStartDate = FiscalYearStartDate;
                    _settings.Save();
                    LoadComptabiliteData(); // Recalculer le CA si la date fiscale change
                }
            };
        }
        
        /// <summary>
        /// Fills the six summary properties. Emitted totals come from a database query on each
        /// call, received totals from the in-memory list, and each net figure is emitted minus
        /// received.
        /// </summary>
        private void LoadComptabiliteData()
        {
            DateTime now = DateTime.Now;
            DateTime firstDayOfMonth = new DateTime(now.Year, now.Month, 1);
            // The month runs up to the first day of the next month, excluded, so a date on its last
            // day counts whatever its time. For a current date in February 2024, the range is
            // 1 Feb to 1 Mar excluded.
            DateTime firstDayOfNextMonth = firstDayOfMonth.AddMonths(1);

            // The stored start date is used as-is, so the fiscal year does not move forward with
            // the current date.
            DateTime firstDayOfYear = FiscalYearStartDate;
            // The fiscal year runs twelve months from the stored start date. A start of 1 Jul 2024
            // gives an end of 1 Jul 2025 excluded, whatever the current date is.
            DateTime firstDayOfNextYear = firstDayOfYear.AddYears(1);

            // Calculer le CA des factures émises
            TotalFacturesEmisesMois = _context.Factures
                .Where(f => f.DateFacture >= firstDayOfMonth && f.DateFacture < firstDayOfNextMonth)
                .Sum(f => f.TotalTTC);

            // Same query as the monthly total, run with the fiscal-year bounds.
            TotalFacturesEmisesAnnee = _context.Factures
                .Where(f => f.DateFacture >= firstDayOfYear && f.DateFacture < firstDayOfNextYear)
                .Sum(f => f.TotalTTC);

            // Calculer le total des factures reçues
            TotalFacturesRecuesMois = FacturesRecues.Where(fr => fr.Date >= firstDayOfMonth && fr.Date < firstDayOfNextMonth)
                                                    .Sum(fr => fr.MontantTTC);
            // This range test includes the time of day: with a start of 1 Jul at midnight, a date
            // of 1 Jul 2025 at 00:00 falls outside the range.
            TotalFacturesRecuesAnnee = FacturesRecues.Where(fr => fr.Date >= firstDayOfYear && fr.Date < firstDayOfNextYear)
                                                    .Sum(fr => fr.MontantTTC);

            // Calculer le CA net
            CAMois = TotalFacturesEmisesMois - TotalFacturesRecuesMois;
            // Emitted 1000 and received 250 in the fiscal year give a net figure of 750.
            CAAnnee = TotalFacturesEmisesAnnee - TotalFacturesRecuesAnnee;
        }

        /// <summary>
        /// Replaces the master list's contents with every row of the table, then rebuilds the
        /// displayed list.
        /// </summary>
        private void LoadFacturesRecues()
        {
            try
            {
                // Clearing first keeps a reload from adding the same rows twice.
                FacturesRecues.Clear();
                foreach (var factureRecue in _context.FacturesRecues.ToList())
                {
                    FacturesRecues.Add(factureRecue);
                }
            }
            catch (Exception ex)
            {
                // On failure the list stays empty after the clear, and the error message is the
                // only sign of it.
                MessageBox.Show($"Erreur lors du chargement des factures reçues depuis la BDD : {ex.Message}", "Erreur de chargement BDD", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs whether or not loading failed, so the displayed list always matches the master
            // list.
            FilterFacturesRecues();
        }

        private void SaveFacturesRecues()
        {
            // Fonction remplacée par le SaveChanges de EF
        }

        /// <summary>
        /// Rebuilds the displayed list from the master list. An empty or whitespace search shows
        /// every row; any other text keeps rows whose reference, file name or amount contains it,
        /// ignoring case.
        /// </summary>
        private void FilterFacturesRecues()
        {
            if (string.IsNullOrWhiteSpace(SearchFactureRecueText))
            {
                // A new collection is built from the master list, so later edits to the master
                // list do not show here until the next filter pass.
                FilteredFacturesRecues = new ObservableCollection<FactureRecue>(FacturesRecues);
            }
            else
            {
                // The amount is formatted with the invariant culture, so the decimal separator is
                // a dot with no thousands separator. An amount of 1250.5 matches "1250.5" but not
                // "1250,5".
                FilteredFacturesRecues = new ObservableCollection<FactureRecue>(
                    FacturesRecues.Where(f =>
                        f.Reference.Contains(SearchFactureRecueText, StringComparison.OrdinalIgnoreCase) ||
                        f.NomFichier.Contains(SearchFactureRecueText, StringComparison.OrdinalIgnoreCase) ||
                        f.MontantTTC.ToString(System.Globalization.CultureInfo.InvariantCulture).Contains(SearchFactureRecueText, StringComparison.OrdinalIgnoreCase)
                    )
                );
            }
        }

        [RelayCommand]
        private void ShowFactureRecueForm()
        {
            // Shows the form for a new entry. Clearing the selection makes the next validation
            // create a record instead of updating one.
            IsFactureRecueFormVisible = true;
            ClearFactureRecueFields();
            SelectedFactureRecue = null;
        }

        [RelayCommand]
        private void ImporterFactureRecue()
        {
            // The selected filter group limits which files the dialog lists. The last group,
            // matching every file, lets any type through.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Image Files|*.jpg;*.jpeg;*.png;*.gif|PDF Files|*.pdf|All Files|*.*"
            };

            // Cancelling the dialog leaves the previously chosen path and name unchanged. No file
            // is copied until validation.
            if (openFileDialog.ShowDialog() == true)
            {
                CheminFichierFactureRecue = openFileDialog.FileName;
                NomFichierFactureRecue = Path.GetFileName(openFileDialog.FileName);
            }
        }

        [RelayCommand]
        private void ValiderFactureRecue()
        {
            // The checks run in order and stop at the first failure, leaving the form open with
            // its values.
            if (MontantFactureRecue <= 0)
            {
                MessageBox.Show("Veuillez entrer un montant TTC valide.", "Erreur de saisie", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(ReferenceFactureRecue))
            {
                MessageBox.Show("Veuillez entrer une référence pour la facture.", "Erreur de saisie", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string cheminFichierLocal = string.Empty;

            // Logique pour sauvegarder le fichier
            if (!string.IsNullOrEmpty(CheminFichierFactureRecue))
            {
                try
                {
                    string extension = Path.GetExtension(CheminFichierFactureRecue);
                    // The name combines the invoice date and a counter. A date of 5 March 2024
                    // with a ".pdf" source gives "Facturerecu-050324-0.pdf", then "-1", "-2" and
                    // so on while names are taken.
                    string newBaseFileName = $"Facturerecu-{DateFactureRecue:ddMMyy}";
                    int suffix = 0;
                    string newFileName = $"{newBaseFileName}-{suffix}{extension}";
                    
                    string destFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DralaTix", "Compta", "Facturesrecues_Fichiers");
                    // Does nothing if the folder already exists.
                    Directory.CreateDirectory(destFolderPath); // S'assurer que le dossier existe
                    string destinationPath = Path.Combine(destFolderPath, newFileName);

                    // Probes counters from 0 upward until the name is free, so an existing stored
                    // file is not overwritten by this copy.
                    while (File.Exists(destinationPath))
                    {
                        suffix++;
                        newFileName = $"{newBaseFileName}-{suffix}{extension}";
                        destinationPath = Path.Combine(destFolderPath, newFileName);
                    }

                    // The destination was just found free, so the overwrite flag only matters if a
                    // file appears at that path in the meantime.
                    File.Copy(CheminFichierFactureRecue, destinationPath, true);
                    cheminFichierLocal = destinationPath;
                    // The form now shows the generated name, which the record stores instead of
                    // the source name.
                    NomFichierFactureRecue = newFileName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Erreur lors de la copie du fichier : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                    // Returning here leaves the context and the list untouched and keeps the form
                    // open.
                    return;
                }
            }

            // No selection means a new record. A selection means the form was filled from that
            // record, so it is edited in place.
            if (SelectedFactureRecue == null)
            {
                var newFactureRecue = new FactureRecue
                {
                    Id = Guid.NewGuid(),
                    MontantTTC = MontantFactureRecue,
                    Date = DateFactureRecue,
                    Reference = ReferenceFactureRecue,
                    CheminFichier = cheminFichierLocal,
                    NomFichier = NomFichierFactureRecue
                };
                // The record gets a new Guid key and the stored path, which is empty when no file
                // was chosen.
                _context.FacturesRecues.Add(newFactureRecue);
                // The entity is added to the context and to the bound collection before
                // SaveChanges. If the save fails, the catch below takes it out of both.
                FacturesRecues.Add(newFactureRecue);
            }
            else
            {
                // Logique de modification
                SelectedFactureRecue.MontantTTC = MontantFactureRecue;
                // When an edit starts, the path field holds the stored file's path, so validation
                // copies that file again under a new counter, and the record then points to the
                // new copy.
                SelectedFactureRecue.Date = DateFactureRecue;
                SelectedFactureRecue.Reference = ReferenceFactureRecue;
                // Without a new copy, the previous file path and name are kept.
                if (!string.IsNullOrEmpty(cheminFichierLocal))
                {
                    SelectedFactureRecue.CheminFichier = cheminFichierLocal;
                    SelectedFactureRecue.NomFichier = NomFichierFactureRecue;
                }
                // Update marks every property of the entity as modified for the next save.
                _context.FacturesRecues.Update(SelectedFactureRecue);
                
                // Mise à jour dans la collection affichée
                int index = FacturesRecues.IndexOf(SelectedFactureRecue);
                if (index != -1)
                {
                    // Assigning the same instance back raises a replace notification, which lets
                    // views bound to the list redraw that row.
                    FacturesRecues[index] = SelectedFactureRecue;
                }
            }

            try
            {
                // Commits every pending change in the context, not only the one made by this
                // command.
                _context.SaveChanges();
                MessageBox.Show("Facture reçue sauvegardée avec succès !", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Rolls back new rows only. Detaching them stops a later SaveChanges from
                // inserting them again, and removing them from the list keeps it in line with the
                // database.
                foreach (var ajout in _context.ChangeTracker.Entries<FactureRecue>().Where(e => e.State == EntityState.Added).ToList())
                {
                    ajout.State = EntityState.Detached;
                    FacturesRecues.Remove(ajout.Entity);
                }
                MessageBox.Show($"Erreur lors de la sauvegarde de la facture reçue dans la BDD : {ex.Message}", "Erreur BDD", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // These steps run after both success and failure: totals are recomputed from the list
            // and the form is reset and hidden.
            LoadComptabiliteData();
            ClearFactureRecueFields();
            IsFactureRecueFormVisible = false;
            FilterFacturesRecues();
        }

        [RelayCommand]
        private void AnnulerFactureRecue()
        {
            // Hides the form and discards its values, selection included, without touching the
            // context.
            IsFactureRecueFormVisible = false;
            ClearFactureRecueFields();
        }

        [RelayCommand]
        private void ViderChampsFactureRecue()
        {
            ClearFactureRecueFields();
        }

        /// <summary>
        /// Resets every form field to its default and also clears the selection, so the next
        /// validation creates a new record.
        /// </summary>
        private void ClearFactureRecueFields()
        {
            MontantFactureRecue = 0;
            DateFactureRecue = DateTime.Today;
            ReferenceFactureRecue = string.Empty;
            CheminFichierFactureRecue = string.Empty;
            NomFichierFactureRecue = string.Empty;
            // Clearing the selection here also affects any list bound to this property.
            SelectedFactureRecue = null;
        }

        [RelayCommand]
        private void ModifierFactureRecue()
        {
            // Fills the form from the selection and keeps the selection set, so the next
            // validation updates that record.
            if (SelectedFactureRecue != null)
            {
                MontantFactureRecue = SelectedFactureRecue.MontantTTC;
                DateFactureRecue = SelectedFactureRecue.Date;
                ReferenceFactureRecue = SelectedFactureRecue.Reference;
                // This is the stored copy's path, not the original source, so validating the edit
                // copies the stored file again.
                CheminFichierFactureRecue = SelectedFactureRecue.CheminFichier;
                NomFichierFactureRecue = SelectedFactureRecue.NomFichier;
                IsFactureRecueFormVisible = true;
            }
            else
            {
                MessageBox.Show("Veuillez sélectionner une facture reçue à modifier.", "Aucune sélection", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        [RelayCommand]
        private void VisualiserFactureRecue()
        {
            // Requires a selection that has a stored file path; otherwise only a message is shown.
            if (SelectedFactureRecue != null && !string.IsNullOrEmpty(SelectedFactureRecue.CheminFichier))
            {
                string filePath = SelectedFactureRecue.CheminFichier;
                // Lower-casing the extension lets ".PDF" and ".pdf" take the same branch.
                string fileExtension = Path.GetExtension(filePath).ToLower();

                // Both viewer sources are reset before the branch, so the viewer never shows
                // something left from a previous file.
                CurrentImageViewSource = null;
                CurrentPdfFilePath = string.Empty;

                if (fileExtension == ".pdf")
                {
                    CurrentPdfFilePath = filePath;
                    // PDFs go to the viewer by path. Loading them is left to whatever the view
                    // binds to this property.
                    IsViewerVisible = true;
                }
                else if (fileExtension == ".jpg" || fileExtension == ".jpeg" || fileExtension == ".png" || fileExtension == ".gif" || fileExtension == ".bmp")
                {
                    try
                    {
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad reads the whole image when EndInit runs and closes the file, so
                        // the stored file is not held open while it is shown.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.UriSource = new Uri(filePath);
                        bitmap.EndInit();
                        CurrentImageViewSource = bitmap;
                        IsViewerVisible = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Impossible de charger l'image : {ex.Message}", "Erreur de visualisation", MessageBoxButton.OK, MessageBoxImage.Error);
                        // Any load error is reported and the viewer stays hidden.
                        IsViewerVisible = false;
                    }
                }
                else
                {
                    try
                    {
                        // Other extensions open in the application the system associates with
                        // them, through the shell.
                        var processInfo = new ProcessStartInfo(filePath)
                        {
                            UseShellExecute = true
                        };
                        Process.Start(processInfo);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Impossible d'ouvrir le fichier avec l'application par défaut : {ex.Message}", "Erreur de visualisation", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // The in-app viewer stays hidden for these files, whether or not the external
                    // open succeeded.
                    IsViewerVisible = false;
                }
            }
            else
            {
                MessageBox.Show("Veuillez sélectionner une facture reçue avec un fichier associé pour visualiser.", "Aucune sélection", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        [RelayCommand]
        private void CloseFileViewer()
        {
            // Hides the viewer and drops both sources, releasing the loaded image.
            IsViewerVisible = false;
            CurrentImageViewSource = null;
            CurrentPdfFilePath = string.Empty;
        }

        [RelayCommand]
        private void SupprimerFactureRecue()
        {
            if (SelectedFactureRecue != null)
            {
                // Nothing is changed unless the user answers Yes.
                var result = MessageBox.Show($"Êtes-vous sûr de vouloir supprimer la facture reçue '{SelectedFactureRecue.Reference}' ?",
                                             "Confirmer la suppression", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    // The entity is marked for deletion and removed from the list before the save
                    // is attempted.
                    _context.FacturesRecues.Remove(SelectedFactureRecue);
                    FacturesRecues.Remove(SelectedFactureRecue);
                    
                    try
                    {
                        _context.SaveChanges();
                        // The stored file is deleted only once the row is gone from the database. If
                        // deleting the file fails, an error is shown and the row stays removed.
                        if (!string.IsNullOrEmpty(SelectedFactureRecue.CheminFichier) && File.Exists(SelectedFactureRecue.CheminFichier))
                        {
                            try
                            {
                                File.Delete(SelectedFactureRecue.CheminFichier);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show($"Erreur lors de la suppression du fichier : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        // Reached only after the database save succeeded, even if deleting the
                        // file showed an error.
                        MessageBox.Show("Facture reçue supprimée avec succès !", "Succès", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Erreur lors de la suppression de la facture reçue dans la BDD : {ex.Message}", "Erreur BDD", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // Runs after both success and failure: totals, form and displayed list are
                    // refreshed from the current list.
                    LoadComptabiliteData();
                    ClearFactureRecueFields();
                    FilterFacturesRecues();
                }
            }
            else
            {
                MessageBox.Show("Veuillez sélectionner une facture reçue à supprimer.", "Aucune sélection", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        
        [RelayCommand]
        private async Task Exporter()
        {
            // Stays true until the finally block, so the flag also covers the time the save dialog
            // is open.
            IsExporting = true;
            string tempExportPath = string.Empty;
            try
            {
                // 1. Créer le dossier d'export temporaire
                tempExportPath = Path.Combine(Path.GetTempPath(), "DralaTixExport", Guid.NewGuid().ToString());
                // Each run gets its own Guid-named folder under a common temporary root, so two
                // runs never write into the same folder.
                Directory.CreateDirectory(tempExportPath);

                // Dossiers dans le zip
                var invoicesEmisesPath = Path.Combine(tempExportPath, "FacturesEmises");
                var invoicesRecuesPath = Path.Combine(tempExportPath, "FacturesRecues");
                Directory.CreateDirectory(invoicesEmisesPath);
                Directory.CreateDirectory(invoicesRecuesPath);

                // 2. Générer les fichiers dans le dossier temporaire
                // a. Rapport Excel
                var excelFilePath = Path.Combine(tempExportPath, "RapportComptabilite.xlsx");
                // The report is written first, into the root of the folder that will be zipped.
                await GenerateExcelReport(excelFilePath);

                // b. Factures Émises
                var facturesEmises = _context.Factures.ToList();
                foreach (var facture in facturesEmises)
                {
                    var pdfPath = Path.Combine(invoicesEmisesPath, $"Facture_{facture.NumeroFacture}.pdf");
                    // Fichier texte factice portant l'extension .pdf
                    File.WriteAllText(pdfPath, $"This is a dummy PDF for Facture {facture.NumeroFacture}. Total TTC: {facture.TotalTTC}, Total HT: {facture.TotalHT}"); 
                }

                // c. Factures Reçues
                foreach (var factureRecue in FacturesRecues)
                {
                    // Records with an empty path, or whose stored file no longer exists, are
                    // skipped without any message.
                    if (!string.IsNullOrEmpty(factureRecue.CheminFichier) && File.Exists(factureRecue.CheminFichier))
                    {
                        var destinationPath = Path.Combine(invoicesRecuesPath, factureRecue.NomFichier);
                        string baseName = Path.GetFileNameWithoutExtension(factureRecue.NomFichier);
                        string extension = Path.GetExtension(factureRecue.NomFichier);
                        int suffix = 0;
                        string currentFileName = factureRecue.NomFichier;
                        string currentDestinationPath = destinationPath;

                        // Avoids overwriting inside the export folder: two records both named
                        // "scan.pdf" become "scan.pdf" and "scan_1.pdf".
                        while (File.Exists(currentDestinationPath))
                        {
                            suffix++;
                            currentFileName = $"{baseName}_{suffix}{extension}";
                            currentDestinationPath = Path.Combine(invoicesRecuesPath, currentFileName);
                        }
                        File.Copy(factureRecue.CheminFichier, currentDestinationPath, true);
                    }
                }

                // 3. Compresser et enregistrer le ZIP
                var zipFileName = $"ExportComptabilite_{DateTime.Now:yyyyMMdd_HHmmss}.zip";
                // The ZIP is built in the temp folder and moved to the chosen path only after the
                // dialog is confirmed. Cancelling therefore leaves nothing at the destination.
                var tempZipFilePath = Path.Combine(Path.GetTempPath(), zipFileName); // Enregistrer d'abord en temp
                // A leftover zip with the same timestamped name is removed, so the next call can
                // create the file.
                if (File.Exists(tempZipFilePath))
                {
                    File.Delete(tempZipFilePath);
                }
                // The zip is written in the temp root, outside the folder it compresses, so it
                // does not include itself.
                ZipFile.CreateFromDirectory(tempExportPath, tempZipFilePath);

                // 4. Afficher la boîte de dialogue pour l'enregistrement final du fichier ZIP
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Filter = "Fichiers Zip (*.zip)|*.zip",
                    FileName = zipFileName,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
                };

                // The zip already exists before the dialog opens; the dialog only picks where it
                // ends up.
                if (saveFileDialog.ShowDialog() == true)
                {
                    var destinationZipPath = saveFileDialog.FileName;
                    // The overwrite flag replaces any file already at the chosen path.
                    File.Move(tempZipFilePath, destinationZipPath, true);
                    // The temporary folder is kept for now and removed when the popup is closed.
                    _exportedZipFilePath = destinationZipPath; // Stocker le chemin pour la popup
                    ShowSaveFileDialog = true; // Afficher la popup personnalisée
                }
                else
                {
                    // Si l'utilisateur annule, supprimer le fichier zip temporaire et le dossier d'export
                    if (File.Exists(tempZipFilePath))
                    {
                        File.Delete(tempZipFilePath);
                    }
                    // Cancelling removes the whole shared temporary root, including folders left
                    // by other export runs.
                    string tempExportRoot = Path.Combine(Path.GetTempPath(), "DralaTixExport");
                    if (Directory.Exists(tempExportRoot))
                    {
                        try
                        {
                            Directory.Delete(tempExportRoot, true);
                        }
                        catch (Exception) { /* Ignorer les erreurs de suppression */ }
                    }
                }
            }
            catch (Exception ex)
            {
                // Le dossier d'export de cette exécution et ses fichiers partiels sont supprimés.
                if (Directory.Exists(tempExportPath))
                {
                    try
                    {
                        // Only this run's folder is removed here. Deletion errors are ignored, so
                        // a failed clean-up does not hide the export error.
                        Directory.Delete(tempExportPath, true);
                    }
                    catch (Exception) { /* Ignorer les erreurs de suppression */ }
                }
                MessageBox.Show($"Erreur lors de l'exportation : {ex.Message}", "Erreur d'exportation", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success, cancel and failure alike.
                IsExporting = false;
            }
        }
        
        /// <summary>
        /// Writes two tables on one sheet: emitted invoices with number, TTC and HT, then received
        /// invoices with file name and TTC, each followed by a bold total row. The sheet is built
        /// on the calling thread and only the save runs on a worker thread.
        /// </summary>
        private async Task GenerateExcelReport(string filePath)
        {
            using (var workbook = new XLWorkbook())
            {
                var worksheet = workbook.Worksheets.Add("Rapport Comptabilité");
                
                // Factures Émises
                worksheet.Range("A1:C2").Style.Font.Bold = true;
                worksheet.Range("A1:C2").Style.Fill.BackgroundColor = XLColor.LightGray;

                worksheet.Cell("A1").Value = "Factures Émises";
                worksheet.Cell("A2").Value = "Numéro Facture";
                worksheet.Cell("B2").Value = "Total TTC";
                worksheet.Cell("C2").Value = "Total HT";

                // Data starts under the header row. With two emitted invoices, data fills rows 3
                // and 4 and the total goes on row 5.
                var currentRow = 3;
                decimal totalTTC = 0;
                decimal totalHT = 0;
                
                // A fresh query, so the report lists every emitted invoice in the table, whatever
                // its date.
                var emittedInvoices = _context.Factures.ToList();
                foreach (var facture in emittedInvoices)
                {
                    worksheet.Cell(currentRow, 1).Value = facture.NumeroFacture;
                    worksheet.Cell(currentRow, 2).Value = facture.TotalTTC;
                    worksheet.Cell(currentRow, 3).Value = facture.TotalHT;
                    totalTTC += facture.TotalTTC;
                    totalHT += facture.TotalHT;
                    currentRow++;
                }

                // The total row takes the row right after the last invoice, or row 3 when there
                // are none.
                worksheet.Cell(currentRow, 1).Value = "Total Factures Émises:";
                worksheet.Cell(currentRow, 2).Value = totalTTC;
                worksheet.Cell(currentRow, 3).Value = totalHT;
                worksheet.Range(currentRow, 1, currentRow, 3).Style.Font.Bold = true;
                
                // Factures Reçues
                currentRow += 2;
                // Continuing the example, one blank row is left at 6, so the title lands on row 7
                // and the headers on row 8.
                worksheet.Cell(currentRow, 1).Value = "Factures Reçues";
                worksheet.Cell(currentRow + 1, 1).Value = "Nom Facture";
                worksheet.Cell(currentRow + 1, 2).Value = "Montant TTC";
                
                worksheet.Range(currentRow, 1, currentRow + 1, 2).Style.Font.Bold = true;
                worksheet.Range(currentRow, 1, currentRow + 1, 2).Style.Fill.BackgroundColor = XLColor.LightGray;

                // Received-invoice data starts two rows below the title, on row 9 in the example.
                currentRow += 2;
                decimal totalFacturesRecuesExcel = 0;
                // Reads the full master list, not the filtered one, so the search text does not
                // change the report.
                foreach (var factureRecue in FacturesRecues)
                {
                    // Column A holds the stored file name, which is empty for records saved
                    // without a file.
                    worksheet.Cell(currentRow, 1).Value = factureRecue.NomFichier;
                    worksheet.Cell(currentRow, 2).Value = factureRecue.MontantTTC;
                    totalFacturesRecuesExcel += factureRecue.MontantTTC;
                    currentRow++;
                }

                worksheet.Cell(currentRow, 1).Value = "Total Factures Reçues:";
                worksheet.Cell(currentRow, 2).Value = totalFacturesRecuesExcel;
                worksheet.Range(currentRow, 1, currentRow, 2).Style.Font.Bold = true;

                // Column widths are adjusted after all cells are filled, so the widths fit the
                // final contents.
                worksheet.ColumnsUsed().AdjustToContents();
                
                // The await sits inside the using block, so the workbook is disposed only after
                // the save has finished.
                await Task.Run(() => workbook.SaveAs(filePath));
            }
        }

        [RelayCommand]
        private void OpenExportFolder()
        {
            // Does nothing unless an export finished and its zip is still at the stored path.
            if (!string.IsNullOrEmpty(_exportedZipFilePath) && File.Exists(_exportedZipFilePath))
            {
                try
                {
                    // The select switch makes the file browser open the zip's folder with the zip
                    // highlighted.
                    Process.Start("explorer.exe", $"/select,\"{_exportedZipFilePath}\"");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Impossible d'ouvrir le dossier : {ex.Message}", "Erreur", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // Whether or not the folder opened, the popup is closed and the temporary files are
            // removed.
            CloseSaveFileDialog();
        }

        [RelayCommand]
        private void CloseSaveFileDialog()
        {
            // Hides the popup, then removes the whole temporary export root, including folders
            // from other runs.
            ShowSaveFileDialog = false;
            // Nettoyer le dossier d'export temporaire s'il existe toujours
            string tempZipLocation = Path.Combine(Path.GetTempPath(), "DralaTixExport");
            if (Directory.Exists(tempZipLocation))
            {
                try
                {
                    // Deletion errors are ignored, so leftover temporary files never block closing
                    // the popup.
                    Directory.Delete(tempZipLocation, true);
                }
                catch (Exception) { /* Ignorer les erreurs de suppression */ }
            }
        }
    }
}
