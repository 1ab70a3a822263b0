/*
 * Runs a login dialog backed by a local user database and an online product-key check. The
 * constructor prefills the last remembered login name from a file under local application data.
 * InitializeAsync must be called afterwards: it checks whether any user row exists to choose
 * between the account-creation form and the login form, then fills the username suggestions.
 * Authenticate verifies the password with BCrypt, probes the key endpoint, and then either
 * revalidates the stored key online or, when the endpoint does not answer as expected, allows an
 * offline login for up to seven days after the last recorded validation. The view binds to the
 * visibility flags and messages; the commands change them, and success raises RequestCloseDialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using EllaDex.Data;
using EllaDex.Models;
using EllaDex.Services;

namespace EllaDex.ViewModels
{
    public partial class LoginViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// One injected context serves every command, so a User entity loaded in one method is
        /// tracked and saved by SaveChangesAsync calls made in another.
        /// </summary>
        private readonly UserDbContext _userContext;
        private readonly SoftSettingsModel _softSettings;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Its token reaches the startup checks, the API probe and the per-user key check; Dispose
        /// cancels it, so those calls then end through their OperationCanceledException handlers.
        /// </summary>
        private System.Threading.CancellationTokenSource _cts;
        // Propriétés Observables
        [ObservableProperty]
        private string _username;

        [ObservableProperty]
        private string _password;

        [ObservableProperty]
        private bool _rememberMe;

        /// <summary>
        /// Authenticate resets this to false on entry; it becomes true only after an online key
        /// validation, an offline login inside the seven-day window, or a key stored through
        /// ValidateProductKey.
        /// </summary>
        [ObservableProperty]
        private bool _isLoggedIn;

        [ObservableProperty]
        private string _errorMessage;

        /// <summary>
        /// True when the users table is empty, when the user explicitly asks for the creation form,
        /// or when the startup check fails with an unexpected error.
        /// </summary>
        [ObservableProperty]
        private bool _needsInitialUserCreation;

        [ObservableProperty]
        private string _productKey;

        [ObservableProperty]
        private bool _isProductKeyValidationNeeded;

        [ObservableProperty]
        private string _productKeyErrorMessage;

        /// <summary>
        /// The login and key sections are switched together with NeedsInitialUserCreation so the
        /// view shows one form at a time: creation, login, or key entry.
        /// </summary>
        [ObservableProperty]
        private bool _isLoginSectionVisible;

        [ObservableProperty]
        private bool _isProductKeySectionVisible;

        [ObservableProperty]
        private bool _isRecoveryLinkVisible;

        /// <summary>
        /// Written only by CheckApiAccessibility, and read once by Authenticate right after the
        /// probe to choose between the online and offline paths.
        /// </summary>
        [ObservableProperty]
        private bool _isApiAccessible;

        /// <summary>
        /// Rebuilt as a whole by LoadSuggestedUsernamesAsync: the saved last login comes first,
        /// then the database logins in alphabetical order, each listed once.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _suggestedUsernames;

        // Champs privés
        private readonly string _lastLoginFilePath;
        /// <summary>
        /// Owned by this instance and released in Dispose.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Base address for the reachability probe; ValidateProductKeyOnline builds the same
        /// endpoint from its own constant, so the two must be changed together.
        /// </summary>
        private const string API_URL = "https://www.ixrator.fr/api"; // URL de l'API pour validation

        // --- Constructeur ---
        public LoginViewModel(UserDbContext userContext, SoftSettingsModel softSettings, INavigationService navigationService)
        {
            // The backing fields are assigned directly, which raises no change notifications; that
            // is harmless here because no view is bound yet.
            _cts = new System.Threading.CancellationTokenSource();
            _username = string.Empty;
            _password = string.Empty;
            _errorMessage = string.Empty;
            _productKey = string.Empty;
            _productKeyErrorMessage = string.Empty;
            _suggestedUsernames = new ObservableCollection<string>();
            // Chemin du fichier pour sauvegarder le dernier login
            _lastLoginFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DralaTix", "Data", "User", "last_login.txt");

            _httpClient = new HttpClient(); // Initialiser le HttpClient
            _userContext = userContext;
            _softSettings = softSettings;
            _navigationService = navigationService;

            // Runs synchronously so Username and RememberMe are filled before the view appears;
            // the database work is left to InitializeAsync because a constructor cannot await.
            LoadLastLogin(); // Charger le dernier login
        }

        // Pour appeler les méthodes asynchrones après la construction
        public async Task InitializeAsync()
        {
            System.Console.WriteLine("[LoginViewModel] Début de InitializeAsync.");
            // The two steps run one after the other because both use the same DbContext, and EF
            // Core rejects concurrent operations on one context.
            await CheckInitialSetupAsync(_cts.Token); // Appeler la méthode unifiée
            await LoadSuggestedUsernamesAsync();

            System.Console.WriteLine("[LoginViewModel] Fin de InitializeAsync.");
        }

        /// <summary>
        /// Posts a fixed request to the key endpoint only to see whether a recognisable answer
        /// comes back.
        /// </summary>
        private async Task CheckApiAccessibility()
        {
            try
            {
                var content = new StringContent(
                    JsonSerializer.Serialize(new { key = "00000", username = "checkapi" }),
                    Encoding.UTF8,
                    "application/json"
                );

                // The call uses the shared token, so after Dispose it throws
                // OperationCanceledException and the API is marked unreachable.
                var response = await _httpClient.PostAsync($"{API_URL}/validate_key", content, _cts.Token);
                var responseContent = await response.Content.ReadAsStringAsync();

                // Affiche ce que l'on reçoit
                System.Console.WriteLine($"[API Check] Contenu de la réponse : {responseContent}");

                // The HTTP status is not checked; only the body decides. A body of " INVALID\n"
                // gives true, while "valid", an empty body or an HTML error page gives false.
                IsApiAccessible = responseContent.Trim().Equals("invalid", StringComparison.OrdinalIgnoreCase);
            }
            catch (HttpRequestException ex)
            {
                System.Console.WriteLine($"Erreur de connectivité API: {ex.Message}");
                IsApiAccessible = false;
            }
            catch (OperationCanceledException)
            {
                System.Console.WriteLine("La requête a été annulée.");
                IsApiAccessible = false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Une erreur inattendue est survenue: {ex.Message}");
                IsApiAccessible = false;
            }
        }

        // --- Méthode Unifiée de Vérification de Démarrage ---
        private async Task CheckInitialSetupAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Only the creation and login sections are chosen here; the key section stays hidden
            // until a login attempt needs it.
            try
            {
                System.Console.WriteLine("[LoginViewModel] Début de CheckInitialSetupAsync.");
                cancellationToken.ThrowIfCancellationRequested();

                // CheckForInitialUserAsync swallows its own errors, so the visibility choice below
                // still runs with whatever NeedsInitialUserCreation ended up as.
                await CheckForInitialUserAsync(cancellationToken).ConfigureAwait(false);
                System.Console.WriteLine($"[LoginViewModel] CheckForInitialUserAsync terminé. NeedsInitialUserCreation: {NeedsInitialUserCreation}");

                if (NeedsInitialUserCreation)
                {
                    IsLoginSectionVisible = false;
                    IsProductKeySectionVisible = false; // Le panneau de connexion doit être masqué
                    System.Console.WriteLine($"[LoginViewModel] NeedsInitialUserCreation est vrai. Affichage du formulaire de création d'utilisateur.");
                }
                else
                {
                    IsLoginSectionVisible = true;
                    IsProductKeySectionVisible = false;
                    System.Console.WriteLine($"[LoginViewModel] Des utilisateurs existent. Affichage du formulaire de connexion.");
                }

                System.Console.WriteLine($"[LoginViewModel] Fin de CheckInitialSetupAsync. État final: NeedsInitialUserCreation={NeedsInitialUserCreation}, IsProductKeySectionVisible={IsProductKeySectionVisible}, IsLoginSectionVisible={IsLoginSectionVisible}");
            }
            catch (OperationCanceledException) { System.Console.WriteLine("CheckInitialSetup annulé"); }
            catch (ObjectDisposedException) { System.Console.WriteLine("DbContext supprimé prématurément."); }
            catch (Exception ex)
            {
                // An unexpected error falls back to the creation form. Cancellation and a disposed
                // context, caught just above, leave every flag as it was.
                System.Console.WriteLine($"Erreur (catch CheckInitialSetup) : {ex.Message}");
                NeedsInitialUserCreation = true;
                IsProductKeySectionVisible = false;
                IsLoginSectionVisible = false;
            }
        }

        /// <summary>
        /// Returns true only when the user has a stored key and the online check answers valid. A
        /// rejected key is cleared from the database, so the next login takes the no-key branch and
        /// asks for a key.
        /// </summary>
        private async Task<bool> CheckProductKeyForUserAsync(User user, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                System.Console.WriteLine("[LoginViewModel] Début de CheckProductKeyForUserAsync.");
                cancellationToken.ThrowIfCancellationRequested();

                if (user == null)
                {
                    System.Console.WriteLine("[LoginViewModel] Erreur: L'utilisateur est null lors de la vérification de la clé produit.");
                    return false;
                }

                // On vérifie seulement si une clé existe localement.
                if (!string.IsNullOrEmpty(user.UserKey))
                {
                    // Copying the stored key into ProductKey leaves it in the key entry box if
                    // validation fails.
                    ProductKey = user.UserKey;
                    System.Console.WriteLine($"[LoginViewModel] Clé locale trouvée pour {user.Login}. Validation en ligne...");

                    // LOGIQUE PRINCIPALE : On revalide la clé en ligne à chaque connexion
                    bool isValid = await ValidateProductKeyOnline(ProductKey, user.Login);

                    // Hidden before the outcome is known and shown again by each failing branch
                    // below.
                    IsRecoveryLinkVisible = false;

                    if (isValid)
                    {
                        System.Console.WriteLine("[LoginViewModel] Clé validée avec succès en ligne pour l'utilisateur.");
                        IsProductKeyValidationNeeded = false;
                        IsProductKeySectionVisible = false;
                        return true; // La clé est valide et en ligne
                    }
                    else
                    {
                        // LOGIQUE DE BLOCAGE : La validation en ligne a échoué.
                        // On ne revalide plus "hors ligne" pour cette session.
                        await Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            // These updates run on the UI thread through the dispatcher; clearing
                            // user.UserKey in the same callback leaves the tracked entity
                            // modified, ready for the save that follows.
                            ProductKeyErrorMessage = "Clé produit invalide. Veuillez saisir une clé valide.";
                            IsProductKeyValidationNeeded = true;
                            IsProductKeySectionVisible = true;
                            IsRecoveryLinkVisible = true;
                            user.UserKey = null; // On efface la clé locale pour forcer une saisie
                        });

                        System.Console.WriteLine("[LoginViewModel] Clé invalide en ligne. Marque la clé comme à ressaisir et affiche la section de validation.");

                        // The save uses the cancellation token, so a cancel at this point lands in
                        // the OperationCanceledException handler and still returns false.
                        await _userContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                        System.Console.WriteLine("[LoginViewModel] Sauvegarde après clé invalide terminée.");

                        return false; // Bloque la connexion
                    }
                }
                else // Aucune clé n'est sauvegardée localement (nouvelle installation ou clé effacée)
                {
                    // Nothing is saved on this branch; login stays blocked until
                    // ValidateProductKey stores a key that the API accepts.
                    IsProductKeyValidationNeeded = true;
                    IsProductKeySectionVisible = true;
                    IsRecoveryLinkVisible = true;
                    ProductKeyErrorMessage = "Aucune clé produit n'a été trouvée pour votre compte. Veuillez en saisir une.";
                    System.Console.WriteLine("[LoginViewModel] Aucune clé trouvée localement pour l'utilisateur, la validation est nécessaire.");
                    return false; // Bloque la connexion tant qu'une clé n'est pas saisie
                }
            }
            catch (OperationCanceledException) { System.Console.WriteLine("CheckProductKeyForUser annulé"); return false; }
            catch (ObjectDisposedException) { System.Console.WriteLine("DbContext supprimé prématurément."); return false; }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Erreur (catch CheckProductKeyForUser) : {ex.Message}");
                // Unlike the two branches above, this fallback leaves IsRecoveryLinkVisible
                // unchanged.
                IsProductKeyValidationNeeded = true;
                IsProductKeySectionVisible = true;
                ProductKeyErrorMessage = "Erreur lors de la vérification de la clé. Veuillez réessayer.";
                return false;
            }
        }

        /// <summary>
        /// Stores a key typed by the user once the API accepts it, then completes the login
        /// directly. It does not set IsKeyValidated or LastKeyValidationDate; only the online
        /// branch of Authenticate records those.
        /// </summary>
        [RelayCommand]
        private async Task ValidateProductKey()
        {
            System.Console.WriteLine("[LoginViewModel] Commande ValidateProductKey exécutée.");
            ProductKeyErrorMessage = string.Empty;

            // An empty or whitespace key is rejected before any database or network call.
            if (string.IsNullOrWhiteSpace(ProductKey))
            {
                ProductKeyErrorMessage = "Veuillez entrer une clé de produit.";
                System.Console.WriteLine("[LoginViewModel] Erreur: Clé de produit vide.");
                return;
            }

            // The user is looked up again from the current Username field, not taken from the
            // object Authenticate loaded.
            var user = await _userContext.Users.FirstOrDefaultAsync(u => u.Login == Username);
            if (user == null)
            {
                ProductKeyErrorMessage = "Utilisateur non trouvé pour l'enregistrement de la clé. Veuillez vous reconnecter.";
                System.Console.WriteLine("[LoginViewModel] Erreur: Utilisateur non trouvé lors de l'enregistrement de la clé.");
                return;
            }

            // Valider la clé avec l'API, en passant le nom d'utilisateur
            System.Console.WriteLine("[LoginViewModel] Appel de ValidateProductKeyOnline depuis la commande...");
            if (!await ValidateProductKeyOnline(ProductKey, user.Login)) // Passage du nom d'utilisateur
            {
                ProductKeyErrorMessage = "Clé invalide.";
                System.Console.WriteLine("[LoginViewModel] Clé invalide après validation en ligne (via commande).");
                return;
            }

            System.Console.WriteLine("[LoginViewModel] Clé valide. Tentative d'enregistrement en BDD locale.");
            // The key reaches the database only after the online check succeeds.
            user.UserKey = ProductKey;
            await _userContext.SaveChangesAsync().ConfigureAwait(false);

            System.Console.WriteLine("[LoginViewModel] Clé enregistrée en BDD locale pour l'utilisateur courant.");
            IsProductKeyValidationNeeded = false;
            IsProductKeySectionVisible = false;
            // IsLoggedIn is set before RequestCloseDialog fires, so the closing handler sees the
            // logged-in state.
            IsLoginSectionVisible = false;
            IsLoggedIn = true;
            RequestCloseDialog?.Invoke();

            System.Console.WriteLine("[LoginViewModel] Clé validée et enregistrée. L'utilisateur est maintenant connecté.");
        }

        // Méthode pour valider la clé produit en ligne
        private async Task<bool> ValidateProductKeyOnline(string key, string username)
        {
            // The key is valid only when the server returns a success status and a body equal to
            // "valid". A non-success status, a network error or any other exception also returns
            // false, so callers cannot tell a rejected key from an outage. No cancellation token
            // is passed to this request.
            const string apiUrl = "https://www.ixrator.fr/api/validate_key";
            try
            {
                System.Console.WriteLine($"[API] Tentative de validation de la clé pour l'utilisateur : {username}");
                System.Console.WriteLine($"[API] URL d'appel : {apiUrl}");
                // Default JsonSerializer options keep the anonymous property names as written,
                // giving a body like {"key":"K","username":"u"}.
                var content = new StringContent(JsonSerializer.Serialize(new { key, username = username }), Encoding.UTF8, "application/json");
                var response = await _httpClient.PostAsync(apiUrl, content).ConfigureAwait(false);
                System.Console.WriteLine($"[API] Réponse reçue avec succès.");
                System.Console.WriteLine($"[API] Code de statut de la réponse : {response.StatusCode}");
                var responseContent = await response.Content.ReadAsStringAsync();
                System.Console.WriteLine($"[API] Contenu brut de la réponse : '{responseContent}'");
                if (!response.IsSuccessStatusCode)
                {
                    System.Console.WriteLine($"[API Erreur] Erreur HTTP lors de la validation de la clé : {response.StatusCode} - {responseContent}");
                    return false;
                }
                // Equals compares the whole trimmed body, ignoring case: " Valid\r\n" counts as
                // valid, while "invalid" or "valid key" does not.
                bool isValid = responseContent.Trim().Equals("valid", StringComparison.OrdinalIgnoreCase);
                System.Console.WriteLine($"[API] Réponse considérée comme : {(isValid ? "VALIDE" : "INVALIDE")}");
                return isValid;
            }
            catch (HttpRequestException httpEx)
            {
                System.Console.WriteLine($"[API Erreur] Erreur de requête HTTP lors de la validation de la clé : {httpEx.Message}");
                // StatusCode is filled only when the exception comes from a response status;
                // connection failures usually leave it null.
                if (httpEx.StatusCode != null)
                {
                    System.Console.WriteLine($"[API Erreur] Code de statut HTTP : {httpEx.StatusCode}");
                }
                return false;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[API Erreur] Erreur inattendue lors de la validation en ligne de la clé : {ex.Message}");
                return false;
            }
        }

        // --- Commandes Relais ---
        
        [RelayCommand]
        private async Task Authenticate()
        {
            // The steps run in a fixed order: clear the state, check the fields, verify the
            // password hash, probe the API, then take the online or offline key path. Every exit
            // without success leaves IsLoggedIn false.
            System.Console.WriteLine($"[DEBUG Authenticate] Username au début de la méthode : '{Username}'");
            System.Console.WriteLine("[LoginViewModel] Commande Authenticate exécutée.");
            ErrorMessage = string.Empty;
            IsLoggedIn = false;

            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
            {
                ErrorMessage = "Veuillez entrer un nom d'utilisateur et un mot de passe.";
                System.Console.WriteLine("[LoginViewModel] Erreur: Nom d'utilisateur ou mot de passe vide.");
                return;
            }

            // Étape 1: Authentification standard
            System.Console.WriteLine($"[LoginViewModel] Recherche de l'utilisateur '{Username}' en BDD...");
            // An unknown login and a wrong password produce the same message; BCrypt.Verify checks
            // the typed password against the stored hash.
            var user = await _userContext.Users.FirstOrDefaultAsync(u => u.Login == Username);
            if (user == null || !BCrypt.Net.BCrypt.Verify(Password, user.PasswordHash))
            {
                ErrorMessage = "Nom d'utilisateur ou mot de passe incorrect.";
                // On failure the remembered name is removed, which also reloads the suggestions;
                // LoadSuggestedUsernamesAsync restores Username afterwards, so the typed name
                // stays in the box.
                await DeleteLastLogin(); // Nettoie si le login est incorrect
                System.Console.WriteLine("[LoginViewModel] Échec d'authentification.");
                return;
            }

            // Étape 2: Vérification de l'accessibilité de l'API
            await CheckApiAccessibility();

            // The value comes from the probe that was just awaited; any answer other than
            // "invalid", or an exception, sends the flow to the offline branch.
            if (IsApiAccessible)
            {
                // L'API est accessible, on procède avec la validation normale
                System.Console.WriteLine("[LoginViewModel] Authentification initiale réussie. L'API est accessible. Vérification de la clé produit...");
                bool hasValidKey = await CheckProductKeyForUserAsync(user, _cts.Token);

                if (hasValidKey)
                {
                    // Le statut est mis à jour sur l'objet user chargé par CheckProductKeyForUserAsync,
                    // qui utilise le même _userContext.
                    user.IsKeyValidated = true;
                    // This timestamp, in local time, starts the seven-day offline window that the
                    // offline branch measures.
                    user.LastKeyValidationDate = DateTime.Now;
                    // Saves the flags set just above on the tracked user, together with any key
                    // change made by CheckProductKeyForUserAsync.
                    await _userContext.SaveChangesAsync();

                    IsLoggedIn = true;
                    ErrorMessage = string.Empty;
                    System.Console.WriteLine("[LoginViewModel] Authentification et validation de clé réussies.");

                    // The remember-me file is written or removed here, and LoadLastLogin reads it
                    // on the next construction.
                    if (RememberMe)
                    {
                        await SaveLastLogin(this.Username);
                        System.Console.WriteLine("[LoginViewModel] Dernier login sauvegardé.");
                    }
                    else
                    {
                        await DeleteLastLogin();
                        System.Console.WriteLine("[LoginViewModel] Dernier login supprimé.");
                    }

                    System.Console.WriteLine("[LoginViewModel] Demande de fermeture de la boîte de dialogue de connexion.");
                    System.Console.WriteLine($"[DEBUG Authenticate] Username avant fermeture : '{Username}'");
                    // The null-conditional call does nothing when no view has subscribed.
                    RequestCloseDialog?.Invoke();
                }
                else
                {
                    // CheckProductKeyForUserAsync has already shown the key section and set its
                    // message; hiding the login section leaves the key form as the only one shown.
                    IsLoginSectionVisible = false;
                    IsProductKeySectionVisible = true;
                    System.Console.WriteLine("[LoginViewModel] Clé produit invalide ou manquante. Affichage de la section de validation de clé.");
                }
            }
            else
            {
                // L'API n'est PAS accessible, on vérifie le statut de la clé
                System.Console.WriteLine("[LoginViewModel] API non accessible. Tentative de connexion hors ligne.");

                // Offline entry is allowed only for users whose key was validated online before.
                if (user.IsKeyValidated)
                {
                    // A missing date is replaced by DateTime.MinValue, which makes the elapsed
                    // time far larger than seven days, so the window check below fails.
                    var timeSinceLastValidation = DateTime.Now - (user.LastKeyValidationDate ?? DateTime.MinValue);
                    // Example: validated 3.6 days ago gives TotalDays 3.6; the int cast yields 3,
                    // so remainingDays is 4, and the message formats the elapsed days with "0",
                    // rounding 3.6 to 4.
                    var remainingDays = 7 - (int)timeSinceLastValidation.TotalDays;
                    if (remainingDays < 0) remainingDays = 0;

                    // The bound is inclusive: exactly 7.0 days still passes, with remainingDays
                    // equal to 0.
                    if (timeSinceLastValidation.TotalDays <= 7) // 7 jours de tolérance
                    {
                        MessageBox.Show($"Connexion en mode hors ligne. Votre clé a été validée il y a plus de {timeSinceLastValidation.TotalDays:0} jours. Il vous reste {remainingDays} jours pour vous reconnecter à internet.", "Mode hors ligne", MessageBoxButton.OK, MessageBoxImage.Information);
                        IsLoggedIn = true;

                        if (RememberMe)
                        {
                            await SaveLastLogin(this.Username);
                        }
                        else
                        {
                            await DeleteLastLogin();
                        }
                        RequestCloseDialog?.Invoke();
                        System.Console.WriteLine("[LoginViewModel] Connexion hors ligne réussie. Délai de 7 jours restant.");
                    }
                    else
                    {
                        // La période d'utilisation hors ligne a expiré
                        user.IsKeyValidated = false;
                        // The expired flag is saved, so every later offline attempt goes to the
                        // never-validated branch until an online login sets it again.
                        await _userContext.SaveChangesAsync();
                        MessageBox.Show("Le délai de reconnexion de 7 jours est dépassé. Veuillez vous reconnecter à internet et saisir votre clé de licence.", "Accès refusé", MessageBoxButton.OK, MessageBoxImage.Error);
                        System.Console.WriteLine("[LoginViewModel] Période d'utilisation hors ligne expirée. Accès refusé.");
                    }
                }
                else
                {
                    // L'utilisateur n'a jamais validé sa clé
                    MessageBox.Show("Votre clé n'est pas validée. Veuillez vous connecter à internet pour vous authentifier.", "Connexion hors ligne refusée", MessageBoxButton.OK, MessageBoxImage.Error);
                    System.Console.WriteLine("[LoginViewModel] Clé jamais validée. Connexion hors ligne refusée.");
                }
            }
        }
        /// <summary>
        /// Creates a user without a key; the flow is reached both on a first run and through
        /// NavigateToUserCreation. Key validation happens at the first login.
        /// </summary>
        [RelayCommand]
        private async Task CreateInitialUser()
        {
            System.Console.WriteLine("[LoginViewModel] Commande CreateInitialUser exécutée.");
            ErrorMessage = string.Empty;

            // Fields are checked in order: both present, password rule, then login uniqueness, and
            // the first failure stops creation.
            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
            {
                ErrorMessage = "Veuillez choisir un nom d'utilisateur et un mot de passe pour le premier utilisateur.";
                System.Console.WriteLine("[LoginViewModel] Erreur: Nom d'utilisateur ou mot de passe vide pour la création.");
                return;
            }

            if (!IsValidPassword(Password))
            {
                ErrorMessage = "Le mot de passe doit contenir au moins 8 caractères, inclure une majuscule, une minuscule, un chiffre et un caractère spécial.";
                System.Console.WriteLine("[LoginViewModel] Erreur: Mot de passe non valide pour la création.");
                return;
            }

            System.Console.WriteLine($"[LoginViewModel] Vérification si l'utilisateur '{Username}' existe déjà...");
            // AnyAsync runs in the database, so whether logins that differ only in case count as
            // duplicates depends on the provider's comparison rules.
            if (await _userContext.Users.AnyAsync(u => u.Login == Username))
            {
                ErrorMessage = "Cet utilisateur existe déjà. Veuillez choisir un autre nom d'utilisateur.";
                System.Console.WriteLine($"[LoginViewModel] Erreur: L'utilisateur '{Username}' existe déjà.");
                return;
            }

            // Création de l'utilisateur sans clé initiale
            var newUser = new User
            {
                Login = Username,
                PasswordHash = BCrypt.Net.BCrypt.HashPassword(Password)
            };

            // Only the BCrypt hash is stored; the typed password is never saved.
            _userContext.Users.Add(newUser);
            System.Console.WriteLine("[LoginViewModel] Ajout du nouvel utilisateur à la BDD...");
            await _userContext.SaveChangesAsync();
            System.Console.WriteLine("[LoginViewModel] Nouvel utilisateur enregistré en BDD.");

            MessageBox.Show("Utilisateur créé avec succès ! Vous pouvez maintenant vous connecter.", "Création réussie", MessageBoxButton.OK, MessageBoxImage.Information);

            // Repasser directement à l'écran de connexion
            NeedsInitialUserCreation = false;
            // Username and Password are left filled in, so the new account can log in at once from
            // the login form.
            IsLoginSectionVisible = true;
            IsProductKeySectionVisible = false;

            // The key fields are cleared so a key shown for an earlier account does not appear for
            // the new one.
            ProductKey = string.Empty;
            ProductKeyErrorMessage = string.Empty;
            // Reloading the list puts the new login among the suggestions.
            await LoadSuggestedUsernamesAsync();

            System.Console.WriteLine("[LoginViewModel] Premier utilisateur créé. Redirection vers le formulaire de connexion.");
        }
        /// <summary>
        /// Switches the view to the creation form and clears the credentials; the work is
        /// synchronous and awaits a completed task only to fit the async command shape.
        /// </summary>
        [RelayCommand]
        private async Task NavigateToUserCreation()
        {
            System.Console.WriteLine("[LoginViewModel] Commande NavigateToUserCreation exécutée.");

            // Configure la vue en mode création
            NeedsInitialUserCreation = true;
            IsProductKeySectionVisible = false;
            IsLoginSectionVisible = false;

            // Nettoie les champs
            Username = string.Empty;
            Password = string.Empty;
            ErrorMessage = string.Empty;

            System.Console.WriteLine("[LoginViewModel] Redirection vers le formulaire de création d'utilisateur.");
            await Task.CompletedTask;
        }
        /// <summary>
        /// Recomputes the form from the database rather than simply showing the login section, so
        /// with an empty users table the creation form comes back.
        /// </summary>
        [RelayCommand]
        private async Task ReturnToLogin()
        {
            System.Console.WriteLine("[LoginViewModel] Commande ReturnToLogin exécutée.");
            // Re-vérifier l'état initial pour mettre à jour 'NeedsInitialUserCreation'
            // qui à son tour mettra à jour les visibilités via CheckInitialSetupAsync
            await CheckInitialSetupAsync(_cts.Token);

            // Recharger les suggestions pour mettre à jour la liste après la création d'un nouvel utilisateur
            await LoadSuggestedUsernamesAsync();

            System.Console.WriteLine("[LoginViewModel] Retour au formulaire de connexion.");
        }

        // --- Méthodes Privées ---
        private bool IsValidPassword(string password)
        {
            // Each pattern needs one matching character anywhere in the string. "Abcdef1!" passes
            // all five checks; "abcdefg1!" fails on the uppercase check.
            if (password.Length < 8) return false;
            if (!Regex.IsMatch(password, @"[A-Z]")) return false;
            if (!Regex.IsMatch(password, @"[a-z]")) return false;
            if (!Regex.IsMatch(password, @"[0-9]")) return false;
            // Anything outside ASCII letters and digits counts here, including spaces and accented
            // letters such as "É", which therefore never satisfies the uppercase check.
            if (!Regex.IsMatch(password, @"[^a-zA-Z0-9]")) return false;
            return true;
        }

        /// <summary>
        /// The whole file text becomes Username as it is, trailing newline included, and RememberMe
        /// is ticked. A read error is only logged, leaving the empty defaults.
        /// </summary>
        private void LoadLastLogin()
        {
            System.Console.WriteLine("[LoginViewModel] Tentative de chargement du dernier login.");
            if (File.Exists(_lastLoginFilePath))
            {
                try
                {
                    Username = File.ReadAllText(_lastLoginFilePath);
                    RememberMe = true; // Si un login est chargé, cela signifie que "Remember Me" était coché
                    System.Console.WriteLine($"[LoginViewModel] Dernier login '{Username}' chargé.");
                    OnPropertyChanged(nameof(Username)); // Notifier l'UI du changement
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"Erreur lors du chargement du dernier login : {ex.Message}");
                }
            }
            else
            {
                System.Console.WriteLine("[LoginViewModel] Aucun fichier de dernier login trouvé.");
            }
        }

        /// <summary>
        /// Creates the folder if it is missing, then writes only the login name. Every exception is
        /// logged and swallowed, so a failed save never blocks a successful login.
        /// </summary>
        private async Task SaveLastLogin(string username)
        {
            try
            {
                var directoryPath = Path.GetDirectoryName(_lastLoginFilePath);

                // Ne créer le répertoire que si le chemin est valide et qu'il n'existe pas
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                    System.Console.WriteLine($"[LoginViewModel] Répertoire de sauvegarde du dernier login créé : {directoryPath}");
                }
                else if (string.IsNullOrEmpty(directoryPath))
                {
                    System.Console.WriteLine($"Avertissement: Le chemin du répertoire pour '{_lastLoginFilePath}' est vide ou null. Impossible de sauvegarder le dernier login.");
                    return; // Sortir si le chemin du répertoire est invalide
                }

                // Écrire le login seulement si le chemin du répertoire est valide
                await File.WriteAllTextAsync(_lastLoginFilePath, username);
                System.Console.WriteLine($"[LoginViewModel] Login '{username}' sauvegardé dans '{_lastLoginFilePath}'.");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Erreur lors de la sauvegarde du dernier login : {ex.Message}");
            }
        }



        /// <summary>
        /// Does nothing; it exists only as a bindable command.
        /// </summary>
        [RelayCommand]
        private async Task Init()
        {
            System.Console.WriteLine("[LoginViewModel] Commande Init exécutée (ne fait rien).");
            await Task.CompletedTask;
        }

        /// <summary>
        /// Suggestions are reloaded only when a file was actually deleted; the deletion runs on a
        /// thread-pool thread, and errors are only logged.
        /// </summary>
        public async Task DeleteLastLogin()
        {
            if (File.Exists(_lastLoginFilePath))
            {
                try
                {
                    await Task.Run(() => File.Delete(_lastLoginFilePath));
                    System.Console.WriteLine("[LoginViewModel] Fichier de dernier login supprimé.");
                    // Recharger les suggestions après avoir supprimé le dernier login
                    await LoadSuggestedUsernamesAsync();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"Erreur lors de la suppression du dernier login : {ex.Message}");
                }
            }
        }


        /// <summary>
        /// Sets NeedsInitialUserCreation to true when the users table has no rows. Cancellation or
        /// a disposed context leave the flag unchanged; any other error sets it to true, which
        /// shows the creation form.
        /// </summary>
        private async Task CheckForInitialUserAsync(System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                System.Console.WriteLine("[LoginViewModel] Début de CheckForInitialUserAsync.");
                cancellationToken.ThrowIfCancellationRequested();
                // A missing context is routed through the same handler as a disposed one.
                if (_userContext == null) throw new ObjectDisposedException(nameof(_userContext));

                System.Console.WriteLine("[LoginViewModel] Avant _userContext.Users.AnyAsync.");
                // AnyAsync without a predicate checks for at least one row of any kind.
                bool userExists = await _userContext.Users.AnyAsync(cancellationToken).ConfigureAwait(false);
                System.Console.WriteLine("[LoginViewModel] Après _userContext.Users.AnyAsync.");

                NeedsInitialUserCreation = !userExists;

                System.Console.WriteLine($"[LoginViewModel] Résultat _userContext.Users.AnyAsync: {userExists}");
                System.Console.WriteLine($"[LoginViewModel] NeedsInitialUserCreation: {NeedsInitialUserCreation}");
                System.Console.WriteLine("[LoginViewModel] Fin de CheckForInitialUserAsync.");
            }
            catch (OperationCanceledException) { System.Console.WriteLine("CheckForInitialUser annulé"); }
            catch (ObjectDisposedException) { System.Console.WriteLine("DbContext supprimé prématurément."); }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Erreur (catch CheckForInitialUser) : {ex.Message}");
                NeedsInitialUserCreation = true;
            }
        }

        /// <summary>
        /// Example: with logins "b", "a" and "c" in the database and "c" in the file, the list
        /// becomes c, a, b. A saved name that is absent from the database is still shown first.
        /// </summary>
        private async Task LoadSuggestedUsernamesAsync()
        {
            System.Console.WriteLine("[LoginViewModel] Début de LoadSuggestedUsernamesAsync.");
            // The name is captured before Clear and written back at the end, even when loading
            // fails.
            var username = Username; // Vider la liste efface le texte du ComboBox : on le remet après
            SuggestedUsernames.Clear(); // Toujours effacer la liste avant de la charger
            List<string> usersFromDb = new List<string>();

            try
            {
                // Charger les logins des utilisateurs depuis la base de données
                usersFromDb = await _userContext.Users
                                                .Select(u => u.Login)
                                                .OrderBy(login => login) // Trier par ordre alphabétique
                                                .ToListAsync();

                System.Console.WriteLine($"[LoginViewModel] {usersFromDb.Count} utilisateurs trouvés en BDD.");

                // Mettre en premier le dernier login sauvegardé
                string lastLogin = string.Empty;
                // The file text is used as read, so a stray newline makes it differ from the
                // database login, and both entries appear.
                if (File.Exists(_lastLoginFilePath)) // Utilise la variable _lastLoginFilePath
                {
                    try
                    {
                        lastLogin = await File.ReadAllTextAsync(_lastLoginFilePath);
                        System.Console.WriteLine($"[LoginViewModel] Dernier login chargé depuis fichier: {lastLogin}");
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine($"Erreur lors de la lecture du dernier login pour suggestions: {ex.Message}");
                    }
                }

                // Ajouter le dernier login en premier s'il existe et n'est pas déjà dans la liste
                if (!string.IsNullOrEmpty(lastLogin) && !SuggestedUsernames.Contains(lastLogin))
                {
                    SuggestedUsernames.Insert(0, lastLogin);
                }

                // Ajouter les autres utilisateurs de la BDD (en évitant les doublons si le last login est déjà là)
                foreach (var user in usersFromDb)
                {
                    // The check skips the login already inserted from the file, so no name appears
                    // twice.
                    if (!SuggestedUsernames.Contains(user))
                    {
                        SuggestedUsernames.Add(user);
                    }
                }

                System.Console.WriteLine($"[LoginViewModel] {SuggestedUsernames.Count} suggestions d'utilisateurs chargées.");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"Erreur lors du chargement des suggestions d'utilisateurs : {ex.Message}");
            }
            // Restoring the captured value also triggers OnUsernameChanged.
            Username = username;
        }

        /// <summary>
        /// The toolkit calls this hook after each change to Username; here it only logs.
        /// </summary>
        partial void OnUsernameChanged(string value)
        {
            System.Console.WriteLine($"[DEBUG] Username modifié -> '{value}'");
        }

        /// <summary>
        /// Cancelling before disposing lets pending awaits on the token observe cancellation. The
        /// injected DbContext is left to whoever supplied it.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            _cts.Dispose();
            _httpClient.Dispose(); // Disposer le HttpClient
        }

        /// <summary>
        /// Reads the current Username rather than a value captured at login, so it should be read
        /// as soon as RequestCloseDialog fires.
        /// </summary>
        public string AuthenticatedUsername => Username;

        /// <summary>
        /// The view sets this handler; each call site checks it for null before raising it.
        /// </summary>
        public Action RequestCloseDialog { get; set; } // Pour que LoginViewModel puisse demander la fermeture de la boîte de dialogue

    }
}
