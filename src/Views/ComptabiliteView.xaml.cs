using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core; // Pour CoreWebView2InitializationCompletedEventArgs
using System.Windows.Threading;
using EllaDex.ViewModels;
using System.ComponentModel;
using System.Threading.Tasks;
using System.IO;

namespace EllaDex.Views
{
    public partial class ComptabiliteView : UserControl
    {
        /// <summary>
        /// Set only by the initialization-completed handler on success. LoadPdf and the DataContext
        /// handler check it, so nothing navigates before CoreWebView2 exists.
        /// </summary>
        private bool _isWebView2Initialized = false;

        /// <summary>
        /// Set while an initialization is pending, so that a second call does not create another
        /// environment before the first one is in place.
        /// </summary>
        private bool _isWebView2Initializing = false;

        public ComptabiliteView()
        {
            InitializeComponent();

            this.DataContextChanged += ComptabiliteView_DataContextChanged;
            // Subscribed before the initialization call below so the completion event cannot be
            // missed.
            PdfWebViewer.CoreWebView2InitializationCompleted += PdfWebViewer_CoreWebView2InitializationCompleted;

            // Not awaited. Failures are reported by the catch inside the method, not to the
            // constructor.
            _ = EnsureWebView2InitializedAsync();
        }

        private async Task EnsureWebView2InitializedAsync()
        {
            // Returns early after the completed handler has run successfully, or while an
            // initialization is still pending.
            if ((PdfWebViewer.CoreWebView2 != null && _isWebView2Initialized) || _isWebView2Initializing)
            {
                return;
            }

            _isWebView2Initializing = true;
            try
            {
                // Définir un chemin spécifique pour les données utilisateur de WebView2 pour cette application
                // Ceci aide à isoler les problèmes potentiels de cache ou de corruption avec d'autres instances de WebView2
                string userDataFolder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "DralaTix", "WebView2UserData");
                
                Directory.CreateDirectory(userDataFolder); // S'assurer que le dossier existe

                // The flag lets a page loaded from a file URL read other file URLs. viewer.html
                // needs this to fetch the PDF passed in its ?file= parameter.
                CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions
                {
                    // Argument supplémentaire pour permettre l'accès aux fichiers locaux
                    AdditionalBrowserArguments = "--allow-file-access-from-files" 
                };
                
                // A null browser folder uses the installed WebView2 runtime. The user data folder
                // keeps this app's profile apart from other WebView2 hosts.
                CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder, options);
                
                // Initialiser WebView2 avec l'environnement spécifique
                await PdfWebViewer.EnsureCoreWebView2Async(environment);
            }
            catch (Exception ex)
            {
                // The error is shown and swallowed. LoadPdf calls this method again on its next
                // request.
                MessageBox.Show($"Erreur lors de la préparation de WebView2 : {ex.Message}", "Erreur WebView2", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                _isWebView2Initializing = false;
            }
        }

        // Traiter quand le ViewModel est défini
        private void ComptabiliteView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching the old view model stops it from driving this view after it is replaced.
            if (e.OldValue is ComptabiliteViewModel oldViewModel)
            {
                oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }

            if (e.NewValue is ComptabiliteViewModel newViewModel)
            {
                newViewModel.PropertyChanged += ViewModel_PropertyChanged;
                // Charger le PDF initial si WebView2 est déjà initialisé
                if (_isWebView2Initialized)
                {
                    // If WebView2 is not ready yet, the completed handler loads the path instead.
                    LoadPdf(newViewModel.CurrentPdfFilePath);
                }
            }
        }

        // Quand WebView2 est initialisé
        private void PdfWebViewer_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                _isWebView2Initialized = true;
                // Désactiver les fonctionnalités non nécessaires de WebView2 pour une meilleure sécurité et performance
                PdfWebViewer.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;
                PdfWebViewer.CoreWebView2.Settings.IsPinchZoomEnabled = false;
                PdfWebViewer.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                PdfWebViewer.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                PdfWebViewer.CoreWebView2.Settings.IsStatusBarEnabled = false;

                // Charger le PDF si déjà présent lors de l'initialisation
                if (DataContext is ComptabiliteViewModel viewModel && !string.IsNullOrEmpty(viewModel.CurrentPdfFilePath))
                {
                    // Covers a view model assigned before initialization finished.
                    LoadPdf(viewModel.CurrentPdfFilePath);
                }
            }
            else
            {
                MessageBox.Show($"Erreur d'initialisation de WebView2 : {e.InitializationException.Message}", "Erreur WebView2", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Suivre les changements du ViewModel
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the path triggers navigation. Other properties are ignored.
            if (e.PropertyName == nameof(ComptabiliteViewModel.CurrentPdfFilePath))
            {
                if (DataContext is ComptabiliteViewModel viewModel)
                {
                    LoadPdf(viewModel.CurrentPdfFilePath);
                }
            }
        }

        // Charger le fichier PDF dans le contrôle WebView2
        private void LoadPdf(string? pdfFilePath)
        {
            // Requests made before initialization are dropped, not queued. The completed handler
            // reads the current path from DataContext, so the latest value is still shown.
            if (!_isWebView2Initialized || PdfWebViewer.CoreWebView2 == null)
            {
                // WebView2 n'est pas prêt, attendre l'initialisation
                _ = EnsureWebView2InitializedAsync(); // Tenter de s'assurer qu'il est initialisé
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(pdfFilePath) && File.Exists(pdfFilePath))
                {
                    // Le fichier viewer.html de PDF.js
                    string viewerPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdfJsViewer", "web", "viewer.html");

                    if (File.Exists(viewerPath))
                    {
                        string pdfUri = new Uri(pdfFilePath).AbsoluteUri; // Obtenir l'URI correcte du fichier PDF
                        string encodedViewerUrl = new Uri(viewerPath).AbsoluteUri + "?file=" + Uri.EscapeDataString(pdfUri);

                        PdfWebViewer.CoreWebView2.Navigate(encodedViewerUrl);
                    }
                    else
                    {
                        MessageBox.Show("Le fichier 'viewer.html' de PDF.js est introuvable. Assurez-vous d'avoir copié les fichiers PDF.js dans le répertoire de sortie de l'application (par exemple, dans un dossier 'PdfJsViewer').", "Erreur de configuration PDF.js", MessageBoxButton.OK, MessageBoxImage.Error);
                        // Cacher la visionneuse si elle ne peut pas charger le PDF
                        if (DataContext is ComptabiliteViewModel viewModel)
                        {
                            // The viewer is hidden here, and nothing in this view sets
                            // IsViewerVisible back to true.
                            viewModel.IsViewerVisible = false;
                        }
                    }
                }
                else // Si pdfFilePath est null ou le fichier n'existe pas
                {
                    // An empty or missing path clears the previous document instead of leaving it
                    // displayed.
                    PdfWebViewer.CoreWebView2.Navigate("about:blank"); // Effacer le contenu de WebView2
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erreur lors du chargement du PDF dans WebView2 : {ex.Message}", "Erreur de Visualisation PDF", MessageBoxButton.OK, MessageBoxImage.Error);
                // Cacher la visionneuse en cas d'erreur
                if (DataContext is ComptabiliteViewModel viewModel)
                {
                    viewModel.IsViewerVisible = false;
                }
            }
        }
    }
}
