using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.EntityFrameworkCore;
using EllaDex.Data;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace EllaDex.ViewModels
{
    public partial class HomeViewModel : BaseViewModel
    {
        private readonly AppDbContext _context;

        public string WelcomeMessage => "Bienvenue dans DralaTix ! Votre solution tout-en-un de gestion.";

        [ObservableProperty]
        private decimal _chiffreAffairesMois;

        [ObservableProperty]
        private int _devisEnAttente;

        [ObservableProperty]
        private int _clientsActifs;

        public string AppVersion { get; }

        public HomeViewModel(AppDbContext context)
        {
            _context = context;

            // LOGIQUE POUR RÉCUPÉRER LA VERSION DEPUIS L'ASSEMBLY
            var version = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);
            AppVersion = $"Version {version.Major}.{version.Minor}.{version.Build}";

            // The task is not awaited, so the constructor returns before the counters are filled;
            // they start at zero and update through property change notifications.
            ChargerDonneesDashboard();
        }

        // La méthode asynchrone qui charge les données réelles
        private async Task ChargerDonneesDashboard()
        {
            // Any failure leaves the remaining counters at their previous values, which start at
            // zero.
            try
            {
                // 1. Récupérer le nombre de clients actifs
                ClientsActifs = await _context.Clients.CountAsync();

                // 2. Calculer le Chiffre d'Affaires du mois en cours
                var premierJourDuMois = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                // Upper bound is the first day of the next month, excluded, so the whole last day
                // counts, whatever the time.
                var premierJourDuMoisSuivant = premierJourDuMois.AddMonths(1);

                ChiffreAffairesMois = await _context.Factures
                    .Where(f => f.DateFacture >= premierJourDuMois && f.DateFacture < premierJourDuMoisSuivant)
                    .SumAsync(f => f.TotalTTC);

                // 3. Compter les devis en attente (Statut "Envoyé")
                DevisEnAttente = await _context.Devis
                    .Where(d => d.Statut == "Envoyé")
                    .CountAsync();
            }
            catch (Exception)
            {
                // Silencieux pour ne pas bloquer l'affichage de l'accueil si le CA échoue
            }
        }
    }
}
