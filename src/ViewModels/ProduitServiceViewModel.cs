using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EllaDex.Data;
using EllaDex.Models;
using System;
using System.Globalization;
using System.Windows; // For Application.Current.Dispatcher

namespace EllaDex.ViewModels
{
    public partial class ProduitServiceViewModel : BaseViewModel
    {
        private readonly AppDbContext _context;
        /// <summary>
        /// This is the maximum number of rows shown after sorting and filtering.
        /// </summary>
        private const int DISPLAY_LIMIT = 20;

        public ObservableCollection<ProduitService> FilteredProduitsServices { get; set; }

        public ObservableCollection<string> TauxTVAs { get; } = new ObservableCollection<string> { "0%", "5.5%", "10%", "20%" };
        public ObservableCollection<string> Types { get; } = new ObservableCollection<string> { "Produit", "Service" };

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FilteredProduitsServices))]
        private string _searchText = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FilteredProduitsServices))]
        private string _selectedFilterType = "Tous";

        public ObservableCollection<string> FilterTypes { get; } = new ObservableCollection<string> { "Tous", "Produit", "Service" };

        // Propriétés pour la section d'ajout (des decimals nullables car c'est ce que la DB attend)
        [ObservableProperty]
        private decimal? _nouveauPrixUnitaireHT;

        [ObservableProperty]
        private decimal? _nouveauPrixTTC;

        [ObservableProperty]
        private decimal? _nouveauTauxTVA; // Ceci est le taux de TVA sous forme de decimal (ex: 0.20m)

        [ObservableProperty]
        private int? _nouveauStock;


        // Ces propriétés sont des chaînes de caractères directement pour le binding du ComboBox
        [ObservableProperty]
        private string _selectedNouveauTauxTVAString; // Le texte du ComboBox (ex: "20%")

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(StartEditingProduitServiceCommand), nameof(SupprimerProduitServiceCommand))]
        [NotifyCanExecuteChangedFor(nameof(SauvegarderModificationCommand))]
        private ProduitService? _selectedProduitService;

        [ObservableProperty]
        private string _nouveauNom = string.Empty;

        [ObservableProperty]
        private string _nouveauDescription = string.Empty;

        [ObservableProperty]
        private string _nouveauType = "Produit";

        [ObservableProperty]
        private string _nouveauCodeArticle = string.Empty;

        // Propriété pour la mode édition
        [ObservableProperty]
        private bool _isEditingProduitService;

        // Propriétés pour la section d'édition des détails
        // Ces propriétés sont également des decimals nullables pour lier aux TextBox d'édition.
        [ObservableProperty]
        private decimal? _editedPrixUnitaireHT;

        [ObservableProperty]
        private decimal? _editedPrixTTC;

        [ObservableProperty]
        private decimal? _editedTauxTVA; // Le taux de TVA sous forme de decimal (ex: 0.20m)

        [ObservableProperty]
        private int? _editedStock;

        // Cette propriété est la chaîne de caractère du ComboBox
        [ObservableProperty]
        private string _selectedEditedTauxTVAString; // Le texte du ComboBox (ex: "20%")

        [ObservableProperty]
        private string _editedNom = string.Empty;

        [ObservableProperty]
        private string _editedDescription = string.Empty;

        [ObservableProperty]
        private string _editedType = string.Empty;

        [ObservableProperty]
        private string _editedCodeArticle = string.Empty;

        // Propriétés calculées pour l'UI
        public bool IsProduitServiceSelected => SelectedProduitService != null;
        /// <summary>
        /// This is only raised inside the dispatcher callback, after the collection has been
        /// swapped.
        /// </summary>
        public bool HasProduitsServices => FilteredProduitsServices != null && FilteredProduitsServices.Any();

        public bool IsProduitTypeSelectedForNouveau => NouveauType == "Produit";
        public bool IsProduitTypeSelectedForEdited => EditedType == "Produit";

        // Propriété pour activer/désactiver les champs de prix HT/TTC dans la section d'ajout
        public bool CanEnterNewPrices => NouveauTauxTVA.HasValue;

        // Propriété pour activer/désactiver les champs de prix HT/TTC dans la section d'édition
        public bool CanEnterEditedPrices => EditedTauxTVA.HasValue;


        public ProduitServiceViewModel(AppDbContext context)
        {
            _context = context;
            FilteredProduitsServices = new ObservableCollection<ProduitService>();
            // Initialiser avec des valeurs par défaut null pour éviter les problèmes de binding WPF initiaux
            
            _nouveauPrixUnitaireHT = null;
            _nouveauPrixTTC = null;
            _nouveauTauxTVA = null; // Le taux de TVA est null jusqu'à ce qu'un taux soit sélectionné
            // Backing fields are assigned directly, so no change callbacks or price calculations
            // run during construction.
            _selectedNouveauTauxTVAString = null; // Explicitly set to null, so "Sélectionner..." is displayed

            // This already needs Application.Current, because the reload queues its update on the
            // dispatcher.
            LoadProduitsServices(); // Appel initial pour charger les produits

            OnPropertyChanged(nameof(CanEnterNewPrices)); // Notifier l'UI de l'état initial
        }

        // --- Logique de Calcul des Prix ---
        private void CalculateNewPrices(string source)
        {
            // Si le Taux de TVA n'a pas de valeur, les prix calculés doivent être nuls
            if (!NouveauTauxTVA.HasValue)
            {
                NouveauPrixUnitaireHT = null;
                NouveauPrixTTC = null;
                return; // Arrêter le calcul si le taux de TVA est null
            }

            // For example, a rate of 0.055 gives a factor of 1.055.
            decimal tvaFactor = GetTvaFactor(NouveauTauxTVA); // Le taux de TVA est déjà un decimal en fraction ici

            if (source == "HT" || source == "TVA_Changed") // TVA_Changed implies recalc from HT existing price
            {
                if (NouveauPrixUnitaireHT.HasValue)
                {
                    NouveauPrixTTC = NouveauPrixUnitaireHT.Value * tvaFactor;
                }
                else if (source == "TVA_Changed" && NouveauPrixTTC.HasValue) // If TVA changed and TTC was existing, calculate HT
                {
                    NouveauPrixUnitaireHT = NouveauPrixTTC.Value / tvaFactor;
                }
            }
            else if (source == "TTC")
            {
                if (NouveauPrixTTC.HasValue)
                {
                    NouveauPrixUnitaireHT = NouveauPrixTTC.Value / tvaFactor;
                }
            }
        }

        private void CalculateEditedPrices(string source)
        {
            // Si le Taux de TVA n'a pas de valeur, les prix calculés doivent être nuls
            if (!EditedTauxTVA.HasValue)
            {
                EditedPrixUnitaireHT = null;
                EditedPrixTTC = null;
                return; // Arrêter le calcul si le taux de TVA est null
            }

            decimal tvaFactor = GetTvaFactor(EditedTauxTVA); // Le taux de TVA est déjà un decimal en fraction ici

            // "TVA_Changed" keeps the HT price and recalculates TTC from it. TTC is only used to
            // rebuild HT when HT is empty.
            if (source == "HT" || source == "TVA_Changed") // TVA_Changed implies recalc from HT existing price
            {
                if (EditedPrixUnitaireHT.HasValue)
                {
                    EditedPrixTTC = EditedPrixUnitaireHT.Value * tvaFactor;
                }
                else if (source == "TVA_Changed" && EditedPrixTTC.HasValue) // If TVA changed and TTC was existing, calculate HT
                {
                    EditedPrixUnitaireHT = EditedPrixTTC.Value / tvaFactor;
                }
            }
            else if (source == "TTC")
            {
                if (EditedPrixTTC.HasValue)
                {
                    EditedPrixUnitaireHT = EditedPrixTTC.Value / tvaFactor;
                }
            }
        }
        // --- Fin Logique de Calcul des Prix ---

        [RelayCommand]
        private void AjouterProduitService()
        {
            // Validation des champs obligatoires
            if (string.IsNullOrWhiteSpace(NouveauNom) || string.IsNullOrWhiteSpace(NouveauType) || SelectedNouveauTauxTVAString == null ||
                NouveauPrixUnitaireHT == null && NouveauPrixTTC == null)
            {
                System.Console.WriteLine("Erreur: Le nom, le type, le taux de TVA et au moins un prix (HT ou TTC) sont obligatoires.");
                return;
            }

            var newProduitService = new ProduitService
            {
                Nom = NouveauNom,
                Description = NouveauDescription,
                // Les prix sont stockés sous forme de chaînes dans le modèle.
                PrixUnitaireHT = NouveauPrixUnitaireHT.HasValue ? NouveauPrixUnitaireHT.Value.ToString("F2", CultureInfo.InvariantCulture) : null,
                CodeArticle = NouveauCodeArticle,
                TauxTVA = SelectedNouveauTauxTVAString, // Stocke le string du taux (ex: "20%")
                PrixTTC = NouveauPrixTTC.HasValue ? NouveauPrixTTC.Value.ToString("F2", CultureInfo.InvariantCulture) : null,
                Type = NouveauType,
                Stock = NouveauType == "Produit" ? NouveauStock ?? 0 : 0
            };
            _context.ProduitsServices.Add(newProduitService);
            // The list is reloaded before the form is cleared. Clearing the form does not touch
            // the database.
            _context.SaveChanges();
            FilterAndLoadProduitsServices();
            ViderNouveauxChamps();
        }

        [RelayCommand]
        private void ViderNouveauxChamps()
        {
            NouveauNom = string.Empty;
            NouveauDescription = string.Empty;
            NouveauPrixUnitaireHT = null;
            NouveauPrixTTC = null;
            NouveauStock = null;
            NouveauType = "Produit";
            NouveauCodeArticle = string.Empty;
            NouveauTauxTVA = null; // Remettre à null
            SelectedNouveauTauxTVAString = null; // Remettre à null

            // Notifier les changements de l'état des commandes et des groupes
            OnPropertyChanged(nameof(CanEnterNewPrices));
            OnPropertyChanged(nameof(IsProduitTypeSelectedForNouveau));
        }

        [RelayCommand(CanExecute = nameof(CanStartEditingProduitService))]
        private void StartEditingProduitService()
        {
            if (SelectedProduitService != null)
            {
                IsEditingProduitService = true;
            }
        }

        private bool CanStartEditingProduitService()
        {
            return SelectedProduitService != null;
        }

        [RelayCommand]
        private void AnnulerModification()
        {
            IsEditingProduitService = false;
            // Setting the selection to null resets the edit fields and the rate string through
            // OnSelectedProduitServiceChanged.
            SelectedProduitService = null; // Désélectionne l'élément pour réafficher le message "Sélectionnez un produit"
            // L'observableproperty SelectedEditedTauxTVAString sera réinitialisée par OnSelectedProduitServiceChanged
            OnPropertyChanged(nameof(CanEnterEditedPrices));
        }

        [RelayCommand(CanExecute = nameof(CanSauvegarderModification))]
        private void SauvegarderModification()
        {
            if (SelectedProduitService != null)
            {
                // Validation des champs obligatoires
                if (string.IsNullOrWhiteSpace(EditedNom) || string.IsNullOrWhiteSpace(EditedType) || SelectedEditedTauxTVAString == null ||
                    EditedPrixUnitaireHT == null && EditedPrixTTC == null)
                {
                    System.Console.WriteLine("Erreur: Le nom, le type, le taux de TVA et au moins un prix (HT ou TTC) sont obligatoires.");
                    return;
                }

                // The edited values are copied onto the tracked entity itself. The displayed item
                // is changed in memory even before SaveChanges runs.
                SelectedProduitService.Nom = EditedNom ?? string.Empty;
                SelectedProduitService.Description = EditedDescription ?? string.Empty;
                SelectedProduitService.CodeArticle = EditedCodeArticle ?? string.Empty;
                // Les prix sont convertis en chaînes pour le modèle
                SelectedProduitService.PrixUnitaireHT = EditedPrixUnitaireHT.HasValue ? EditedPrixUnitaireHT.Value.ToString("F2", CultureInfo.InvariantCulture) : null;
                SelectedProduitService.TauxTVA = SelectedEditedTauxTVAString; // Garder le string du taux TVA
                SelectedProduitService.PrixTTC = EditedPrixTTC.HasValue ? EditedPrixTTC.Value.ToString("F2", CultureInfo.InvariantCulture) : null;

                SelectedProduitService.Type = EditedType ?? "Produit";
                // Services always get a stock of 0, and a product with no stock entered also gets
                // 0.
                SelectedProduitService.Stock = EditedType == "Produit" ? EditedStock ?? 0 : 0;

                _context.ProduitsServices.Update(SelectedProduitService);
                _context.SaveChanges();
                FilterAndLoadProduitsServices(); // Recharger la liste filtrée pour refléter les changements
                IsEditingProduitService = false;
                // Clearing the selection triggers OnSelectedProduitServiceChanged, which empties
                // every Edited field and leaves edit mode. The entity must be written and saved
                // before this line.
                SelectedProduitService = null; // Réinitialiser la sélection après sauvegarde
                OnPropertyChanged(nameof(CanEnterEditedPrices)); // Notifier l'UI de l'état
            }
        }

        private bool CanSauvegarderModification()
        {
            return SelectedProduitService != null;
        }

        [RelayCommand(CanExecute = nameof(CanSupprimerProduitService))]
        private void SupprimerProduitService()
        {
            if (SelectedProduitService != null)
            {
                _context.ProduitsServices.Remove(SelectedProduitService);
                _context.SaveChanges();
                FilterAndLoadProduitsServices(); // Recharger la liste filtrée
                SelectedProduitService = null; // Réinitialiser la sélection après suppression
                IsEditingProduitService = false;
            }
        }

        private bool CanSupprimerProduitService()
        {
            return SelectedProduitService != null;
        }

        // --- Filtrage et chargement des produits/services ---
        private void LoadProduitsServices()
        {
            FilterAndLoadProduitsServices();
        }

        private void FilterAndLoadProduitsServices()
        {
            // The whole table is loaded and sorted by Nom before filtering. The Where clauses
            // below therefore run in memory, where TryParse and culture-aware ToLower can be used.
            IEnumerable<ProduitService> query = _context.ProduitsServices.OrderBy(p => p.Nom).ToList();

            // Any value other than "Produit" or "Service", including "Tous", applies no type
            // filter.
            if (SelectedFilterType == "Produit")
            {
                query = query.Where(ps => ps.Type == "Produit");
            }
            else if (SelectedFilterType == "Service")
            {
                query = query.Where(ps => ps.Type == "Service");
            }

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                string lowerSearchText = SearchText.ToLower(CultureInfo.InvariantCulture);
                // A numeric search matches a price by value, not by text. "20" matches a stored
                // "20.00" because decimal equality ignores trailing zeros.
                decimal? searchDecimal = decimal.TryParse(lowerSearchText, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal d) ? d : null;
                int? searchInt = int.TryParse(lowerSearchText, NumberStyles.Any, CultureInfo.InvariantCulture, out int i) ? i : null;

                query = query.Where(ps =>
                    (ps.Nom != null && ps.Nom.ToLower(CultureInfo.InvariantCulture).Contains(lowerSearchText)) ||
                    (ps.CodeArticle != null && ps.CodeArticle.ToLower(CultureInfo.InvariantCulture).Contains(lowerSearchText)) ||
                    (searchDecimal.HasValue && ps.PrixUnitaireHT != null && decimal.TryParse(ps.PrixUnitaireHT, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal psPriceHT) && psPriceHT == searchDecimal.Value) ||
                    (searchDecimal.HasValue && ps.PrixTTC != null && decimal.TryParse(ps.PrixTTC, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal psPriceTTC) && psPriceTTC == searchDecimal.Value) ||
                    (searchInt.HasValue && ps.Stock.HasValue && ps.Stock.Value == searchInt.Value)
                );
            }

            // Only the first 20 matches in name order are shown. Matches further down the list
            // stay hidden until the search is narrowed.
            var newFilteredCollection = new ObservableCollection<ProduitService>(query.Take(DISPLAY_LIMIT).ToList());

            // The collection is replaced, not modified in place, and the swap is queued on the UI
            // dispatcher. FilteredProduitsServices and HasProduitsServices are not yet updated
            // when this method returns. Application.Current must exist, so the constructor needs a
            // running WPF application.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                FilteredProduitsServices = newFilteredCollection;
                OnPropertyChanged(nameof(FilteredProduitsServices));
                OnPropertyChanged(nameof(HasProduitsServices));
            }));
        }

        // Méthodes de rappel pour détecter les changements dans les propriétés qui doivent déclencher un filtrage
        partial void OnSearchTextChanged(string value)
        {
            FilterAndLoadProduitsServices();
        }

        partial void OnSelectedFilterTypeChanged(string value)
        {
            FilterAndLoadProduitsServices();
        }
        // Fin filtrage et chargement

        // Méthodes pour parser le taux de TVA (converti en decimal 0-1)
        private decimal? ParseTauxTVAFromString(string? tauxTVAString)
        {
            if (string.IsNullOrWhiteSpace(tauxTVAString)) return null;

            // Tente de parser la valeur, ignorant les '%' si présents
            if (decimal.TryParse(tauxTVAString.Replace("%", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result))
            {
                // Si le nombre est > 1, on suppose que c'est un pourcentage (ex: 20), on divise par 100
                // Sinon (ex: 0.20), on le prend tel quel.
                return result > 1m ? result / 100m : result;
            }
            return null;
        }

        private decimal GetTvaFactor(decimal? tauxTVA)
        {
            if (tauxTVA.HasValue)
            {
                return 1m + tauxTVA.Value;
            }
            // A null rate is treated as a factor of 1, so prices pass through unchanged.
            return 1m; // Pas de TVA
        }

        // --- Callbacks pour les ObservableProperties (MVVM Toolkit) ---

        // Callback pour les champs de prix HT/TTC de la section d'ajout
        partial void OnNouveauPrixUnitaireHTChanged(decimal? value)
        {
            CalculateNewPrices("HT");
        }

        partial void OnNouveauPrixTTCChanged(decimal? value)
        {
            CalculateNewPrices("TTC");
        }

        partial void OnNouveauTypeChanged(string value)
        {
            OnPropertyChanged(nameof(IsProduitTypeSelectedForNouveau));
            // Leaving the "Produit" type discards any stock entered, which matches the 0 saved for
            // services.
            if (value != "Produit")
            {
                NouveauStock = null;
            }
        }

        // Callback pour le ComboBox de la section d'ajout
        partial void OnSelectedNouveauTauxTVAStringChanged(string? value)
        {
            NouveauTauxTVA = ParseTauxTVAFromString(value);

            // Déclenche un recalcul des prix si le taux de TVA change et qu'un prix de base existe
            CalculateNewPrices("TVA_Changed");
            // CanEnterNewPrices is derived from NouveauTauxTVA and has no automatic notification,
            // so it is raised by hand here.
            OnPropertyChanged(nameof(CanEnterNewPrices)); // Notifier que l'état des prix peut avoir changé
        }

        partial void OnSelectedProduitServiceChanged(ProduitService? value)
        {
            OnPropertyChanged(nameof(IsProduitServiceSelected));
            if (value != null)
            {
                // The rate string is set first so that EditedTauxTVA is parsed before the prices
                // below are assigned, and their callbacks recalculate with this item's rate.
                SelectedEditedTauxTVAString = value.TauxTVA;
                EditedNom = value.Nom ?? string.Empty;
                EditedDescription = value.Description ?? string.Empty;
                EditedCodeArticle = value.CodeArticle ?? string.Empty;
                EditedType = value.Type ?? string.Empty;
                // Stock is assigned after Type because a non-"Produit" type clears EditedStock in
                // OnEditedTypeChanged. The stored stock must be written last so it is not lost.
                EditedStock = value.Stock;

                // Convertir les chaînes de la DB vers les decimal? pour les ObservableProperties
                EditedPrixUnitaireHT = decimal.TryParse(value.PrixUnitaireHT, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal ht) ? ht : null;
                EditedPrixTTC = decimal.TryParse(value.PrixTTC, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal ttc) ? ttc : null;

                OnPropertyChanged(nameof(CanEnterEditedPrices)); // Notifier l'état d'activation des champs
            }
            else
            {
                // Réinitialiser tous les champs d'édition si aucun élément n'est sélectionné
                IsEditingProduitService = false; // Assurez-vous que le mode édition est désactivé
                EditedNom = string.Empty;
                EditedDescription = string.Empty;
                EditedCodeArticle = string.Empty;
                EditedType = string.Empty;
                EditedStock = null;

                EditedPrixUnitaireHT = null;
                EditedPrixTTC = null;

                SelectedEditedTauxTVAString = null; // Remettre à null pour afficher "Sélectionner..."
                OnPropertyChanged(nameof(CanEnterEditedPrices)); // Notifier l'état d'activation des champs
            }
        }

        // Callback pour les champs de prix HT/TTC de la section d'édition
        // Les méthodes de rappel liées aux prix déclenchent le recalcul des prix secondaires
        partial void OnEditedPrixUnitaireHTChanged(decimal? value)
        {
            CalculateEditedPrices("HT");
        }

        partial void OnEditedPrixTTCChanged(decimal? value)
        {
            CalculateEditedPrices("TTC");
        }

        // Callback pour le taux de TVA de la section d'édition
        partial void OnEditedTauxTVAChanged(decimal? value)
        {
            // Déclenche un recalcul des prix si le taux de TVA change
            CalculateEditedPrices("TVA_Changed");
            OnPropertyChanged(nameof(CanEnterEditedPrices)); // Notifier l'état d'activation des champs
        }

        partial void OnEditedTypeChanged(string value)
        {
            OnPropertyChanged(nameof(IsProduitTypeSelectedForEdited));
            if (value != "Produit")
            {
                EditedStock = null;
            }
        }

        // Callback pour le ComboBox de la section d'édition
        partial void OnSelectedEditedTauxTVAStringChanged(string? value)
        {
            EditedTauxTVA = ParseTauxTVAFromString(value);

            // Déclenche un recalcul des prix si le taux de TVA change et qu'un prix de base existe
            CalculateEditedPrices("TVA_Changed");
            OnPropertyChanged(nameof(CanEnterEditedPrices)); // Notifier que l'état des prix peut avoir changé
        }
        // --- Fin Callbacks ---
    }
}
