/*
 * Keeps a searchable list of clients read from an EF Core context, with two sets of bound text
 * fields: one for creating a client and one for editing the selected client. Selecting a client
 * copies its values into the edit fields, and saving writes them back, persists them and reloads
 * the list. Two flags, new-form visible and editing, decide which commands may run, and each
 * change to either flag re-evaluates the command states. Changing the search text, adding a client
 * or saving an edit rebuilds FilteredClients from a fresh query ordered by name and capped at
 * CLIENT_LIMIT rows, while deleting only removes the row from the current list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using EllaDex.Data;
using EllaDex.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace EllaDex.ViewModels
{
    public partial class ClientViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by every command. All reads and writes, and each list rebuild, go through this
        /// one context.
        /// </summary>
        private readonly AppDbContext _context;

        /// <summary>
        /// Null means nothing is selected. Setting it to null also leaves editing mode and empties
        /// the edit fields through OnSelectedClientChanged.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ModifierClientCommand), nameof(SupprimerClientCommand))]
        private Client _selectedClient;

        [ObservableProperty]
        private bool _isEditingClient; // True while the selected client is being modified

        [ObservableProperty]
        private bool _isNewClientFormVisible; // True if the new client creation form is visible

        /// <summary>
        /// Computed from the two flags, so it raises no change event on its own. Both flag change
        /// handlers raise PropertyChanged for it, and any new flag that feeds it must do the same.
        /// </summary>
        public bool IsAnyFormVisible => IsNewClientFormVisible || IsEditingClient;

        /// <summary>
        /// The same instance is cleared and refilled rather than replaced, so bindings keep
        /// watching one collection. Assigning a new collection through this plain setter would
        /// raise no change notification.
        /// </summary>
        public ObservableCollection<Client> FilteredClients { get; set; }

        [ObservableProperty]
        private string _nouveauClientNom = string.Empty;

        [ObservableProperty]
        private string _nouveauClientEmail = string.Empty;

        [ObservableProperty]
        private string _nouveauClientTelephone = string.Empty;

        [ObservableProperty]
        private string _nouveauClientAdresse = string.Empty;
        [ObservableProperty]
        private string _nouveauClientVille = string.Empty;
        [ObservableProperty]
        private string _nouveauClientCodePostal = string.Empty;
        [ObservableProperty]
        private string _nouveauClientPays = string.Empty;
        [ObservableProperty]
        private string _nouveauClientSirenSiret = string.Empty;
        [ObservableProperty]
        private string _nouveauClientTVA = string.Empty;

        /// <summary>
        /// The edit fields are copies, so the selected Client stays unchanged until
        /// SauvegarderModification writes them back. Cancelling therefore needs no rollback.
        /// </summary>
        [ObservableProperty]
        private string _editedClientNom = string.Empty;

        [ObservableProperty]
        private string _editedClientEmail = string.Empty;

        [ObservableProperty]
        private string _editedClientTelephone = string.Empty;

        [ObservableProperty]
        private string _editedClientAdresse = string.Empty;
        [ObservableProperty]
        private string _editedClientVille = string.Empty;
        [ObservableProperty]
        private string _editedClientCodePostal = string.Empty;
        [ObservableProperty]
        private string _editedClientPays = string.Empty;
        [ObservableProperty]
        private string _editedClientSirenSiret = string.Empty;
        [ObservableProperty]
        private string _editedClientTVA = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FilteredClients))]
        private string _searchText = string.Empty;

        /// <summary>
        /// Caps the list. With 80 matching clients, only the first 50 by name are shown.
        /// </summary>
        private const int CLIENT_LIMIT = 50;

        public ClientViewModel(AppDbContext context)
        {
            _context = context;
            // Writes the database data source to the console whenever the view model is built.
            System.Console.WriteLine("DB PATH: " + _context.Database.GetDbConnection().DataSource);
            FilteredClients = new ObservableCollection<Client>();
            // Fills the list at construction. With an empty search this shows the first 50 clients
            // by name.
            LoadClients();
        }

        /// <summary>
        /// Runs after SelectedClient changes. Nom, Email and Telephone are copied as they are,
        /// while the six optional fields turn null into an empty string. Selecting a client does
        /// not start editing; only ModifierClient sets IsEditingClient.
        /// </summary>
        partial void OnSelectedClientChanged(Client value)
        {
            if (value != null)
            {
                EditedClientNom = value.Nom;
                EditedClientEmail = value.Email;
                EditedClientTelephone = value.Telephone;
                EditedClientAdresse = value.Adresse ?? string.Empty;
                EditedClientVille = value.Ville ?? string.Empty;
                EditedClientCodePostal = value.CodePostal ?? string.Empty;
                EditedClientPays = value.Pays ?? string.Empty;
                EditedClientSirenSiret = value.SirenSiret ?? string.Empty;
                EditedClientTVA = value.TVA ?? string.Empty;
                IsNewClientFormVisible = false; // Bascule vers l'édition
            }
            else
            {
                IsEditingClient = false;
                EditedClientNom = string.Empty;
                EditedClientEmail = string.Empty;
                EditedClientTelephone = string.Empty;
                EditedClientAdresse = string.Empty;
                EditedClientVille = string.Empty;
                EditedClientCodePostal = string.Empty;
                EditedClientPays = string.Empty;
                EditedClientSirenSiret = string.Empty;
                EditedClientTVA = string.Empty;
            }
            ModifierClientCommand.NotifyCanExecuteChanged();
            SupprimerClientCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Opening or closing the edit form changes which commands are allowed, so all three
        /// command states and IsAnyFormVisible are refreshed.
        /// </summary>
        partial void OnIsEditingClientChanged(bool value)
        {
            OnPropertyChanged(nameof(IsAnyFormVisible));
            ShowNewClientFormCommand.NotifyCanExecuteChanged();
            ModifierClientCommand.NotifyCanExecuteChanged();
            SupprimerClientCommand.NotifyCanExecuteChanged();
        }

        partial void OnIsNewClientFormVisibleChanged(bool value)
        {
            OnPropertyChanged(nameof(IsAnyFormVisible));
            ShowNewClientFormCommand.NotifyCanExecuteChanged();
            ModifierClientCommand.NotifyCanExecuteChanged();
            SupprimerClientCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// The flag is set before the selection is cleared. Clearing SelectedClient runs the
        /// selection handler, which sets IsEditingClient to false and empties the edit fields.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanShowNewClientForm))]
        private void ShowNewClientForm()
        {
            IsNewClientFormVisible = true;
            IsEditingClient = false;
            SelectedClient = null; // Deselects any selected client
            NouveauClientNom = string.Empty;
            NouveauClientEmail = string.Empty;
            NouveauClientTelephone = string.Empty;
            NouveauClientAdresse = string.Empty;
            NouveauClientVille = string.Empty;
            NouveauClientCodePostal = string.Empty;
            NouveauClientPays = string.Empty;
            NouveauClientSirenSiret = string.Empty;
            NouveauClientTVA = string.Empty;
        }

        /// <summary>
        /// Disabled while either form is open, so the two forms never show at once from this
        /// command.
        /// </summary>
        private bool CanShowNewClientForm()
        {
            return !IsNewClientFormVisible && !IsEditingClient;
        }

        [RelayCommand]
        private void AddClient()
        {
            // A blank or whitespace-only name does nothing: the form stays open and keeps its
            // values. The command has no CanExecute check, so it is always enabled.
            if (!string.IsNullOrWhiteSpace(NouveauClientNom))
            {
                var client = new Client
                {
                    Nom = NouveauClientNom,
                    Email = NouveauClientEmail,
                    Telephone = NouveauClientTelephone,
                    Adresse = NouveauClientAdresse,
                    Ville = NouveauClientVille,
                    CodePostal = NouveauClientCodePostal,
                    Pays = NouveauClientPays,
                    SirenSiret = NouveauClientSirenSiret,
                    TVA = NouveauClientTVA
                };
                _context.Clients.Add(client);
                // The save comes before the reload, so the new row is part of the query. It
                // appears only if it matches the current search and falls within the first 50 by
                // name.
                _context.SaveChanges();
                FilterAndLoadClients();
                // Clears fields
                NouveauClientNom = string.Empty;
                NouveauClientEmail = string.Empty;
                NouveauClientTelephone = string.Empty;
                NouveauClientAdresse = string.Empty;
                NouveauClientVille = string.Empty;
                NouveauClientCodePostal = string.Empty;
                NouveauClientPays = string.Empty;
                NouveauClientSirenSiret = string.Empty;
                NouveauClientTVA = string.Empty;
                // Bascule back to list view
                IsNewClientFormVisible = false;
                SelectedClient = null;
            }
        }

        [RelayCommand]
        private void AnnulerNouveauClient()
        {
            IsNewClientFormVisible = false;
            NouveauClientNom = string.Empty;
            NouveauClientEmail = string.Empty;
            NouveauClientTelephone = string.Empty;
            NouveauClientAdresse = string.Empty;
            NouveauClientVille = string.Empty;
            NouveauClientCodePostal = string.Empty;
            NouveauClientPays = string.Empty;
            NouveauClientSirenSiret = string.Empty;
            NouveauClientTVA = string.Empty;
        }

        /// <summary>
        /// Copies the selected client's values again, the same way the selection handler does, and
        /// then switches to editing mode. It is enabled only when a client is selected and no form
        /// is open.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanModifierClient))]
        private void ModifierClient()
        {
            if (SelectedClient != null)
            {
                EditedClientNom = SelectedClient.Nom;
                EditedClientEmail = SelectedClient.Email;
                EditedClientTelephone = SelectedClient.Telephone;
                EditedClientAdresse = SelectedClient.Adresse ?? string.Empty;
                EditedClientVille = SelectedClient.Ville ?? string.Empty;
                EditedClientCodePostal = SelectedClient.CodePostal ?? string.Empty;
                EditedClientPays = SelectedClient.Pays ?? string.Empty;
                EditedClientSirenSiret = SelectedClient.SirenSiret ?? string.Empty;
                EditedClientTVA = SelectedClient.TVA ?? string.Empty;

                IsEditingClient = true;
                IsNewClientFormVisible = false;
            }
        }

        private bool CanModifierClient()
        {
            return SelectedClient != null && !IsNewClientFormVisible && !IsEditingClient;
        }

        [RelayCommand(CanExecute = nameof(CanSupprimerClient))]
        private void SupprimerClient()
        {
            if (SelectedClient != null)
            {
                // The entity is deleted and saved, then the same reference is removed from the
                // list before SelectedClient is cleared. The list is not re-queried, so if 50 rows
                // were shown and more clients exist, 49 remain visible until the next reload.
                _context.Clients.Remove(SelectedClient);
                _context.SaveChanges();
                FilteredClients.Remove(SelectedClient);
                SelectedClient = null;
            }
        }

        private bool CanSupprimerClient()
        {
            return SelectedClient != null && !IsNewClientFormVisible && !IsEditingClient;
        }

        [RelayCommand]
        private void AnnulerModification()
        {
            // Clearing the selection lets the selection handler empty the edit fields. The entity
            // was never touched, so nothing else needs to be restored.
            IsEditingClient = false;
            SelectedClient = null;
        }

        [RelayCommand]
        private void SauvegarderModification() // No parameter needed as fields are directly in ClientView
        {
            if (SelectedClient != null)
            {
                // All nine fields are written back. An optional field that was null comes back as
                // an empty string, so a client with no Adresse gets "" after any save.
                SelectedClient.Nom = EditedClientNom;
                SelectedClient.Email = EditedClientEmail;
                SelectedClient.Telephone = EditedClientTelephone;
                SelectedClient.Adresse = EditedClientAdresse;
                SelectedClient.Ville = EditedClientVille;
                SelectedClient.CodePostal = EditedClientCodePostal;
                SelectedClient.Pays = EditedClientPays;
                SelectedClient.SirenSiret = EditedClientSirenSiret;
                SelectedClient.TVA = EditedClientTVA;

                // Update marks the whole entity as modified before saving. The list is reloaded
                // last because a changed Nom can move the client in the ordering or out of the
                // 50-row window.
                _context.Clients.Update(SelectedClient);
                _context.SaveChanges();
                IsEditingClient = false;
                SelectedClient = null;
                FilterAndLoadClients();
            }
        }

        /// <summary>
        /// Each change to the text, keystroke by keystroke when bound that way, runs a new database
        /// query.
        /// </summary>
        partial void OnSearchTextChanged(string value)
        {
            FilterAndLoadClients(); // Filters in real time
        }

        private void LoadClients()
        {
            FilterAndLoadClients();
        }

        private void FilterAndLoadClients()
        {
            // The list is cleared before the query runs. If the query throws, the list stays
            // empty.
            FilteredClients.Clear();

            var query = _context.Clients.AsQueryable();

            // A blank or whitespace-only search applies no filter.
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // The term and each searched column are lowercased, so "DUP" matches a Nom of
                // "Dupont". Nom is compared without a null check; Email, Telephone, Pays and
                // SirenSiret are checked first. Adresse, Ville, CodePostal and TVA are not
                // searched.
                var lowerSearchText = SearchText.ToLower();
                query = query.Where(c =>
                    (c.Nom.ToLower().Contains(lowerSearchText)) ||
                    (c.Email != null && c.Email.ToLower().Contains(lowerSearchText)) ||
                    (c.Telephone != null && c.Telephone.ToLower().Contains(lowerSearchText)) ||
                    (c.Pays != null && c.Pays.ToLower().Contains(lowerSearchText)) ||
                    (c.SirenSiret != null && c.SirenSiret.ToLower().Contains(lowerSearchText)));
            }

            // Applies the limit and loads
            foreach (var client in query.OrderBy(c => c.Nom).Take(CLIENT_LIMIT).ToList())
            {
                // Rows are added one at a time, and each addition raises its own
                // collection-changed event.
                FilteredClients.Add(client);
            }
        }
    }
}
