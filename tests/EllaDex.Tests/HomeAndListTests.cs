/*
 * Tests the dashboard, quote list and invoice list view models against a seeded SQLite file. Seed
 * adds two clients and gives every invoice and quote to Dupont: F-1 on the first of the current
 * month, F-0 the day before, D-1 ten days before the month with status "Envoyé", D-2 on the first
 * with "Accepté".
 */
using EllaDex.Models;
using EllaDex.ViewModels;
using Xunit;

namespace EllaDex.Tests
{
    public class HomeAndListTests
    {
        private static void Seed(string dbPath)
        {
            using var context = TestEnvironment.Reopen(dbPath);
            var dupont = new Client { Nom = "Dupont" };
            context.Clients.AddRange(dupont, new Client { Nom = "Martin" });
            var debutDuMois = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            context.Factures.AddRange(
                new Facture { NumeroFacture = "F-1", DateFacture = debutDuMois, Client = dupont, TotalHT = 100m, TotalTTC = 120m },
                new Facture { NumeroFacture = "F-0", DateFacture = debutDuMois.AddDays(-1), Client = dupont, TotalHT = 50m, TotalTTC = 60m });
            context.Devis.AddRange(
                new Devis { NumeroDevis = "D-1", DateDevis = debutDuMois.AddDays(-10), Client = dupont, TotalTTC = 10m, Statut = "Envoyé" },
                new Devis { NumeroDevis = "D-2", DateDevis = debutDuMois, Client = dupont, TotalTTC = 20m, Statut = "Accepté" });
            context.SaveChanges();
        }

        [Fact]
        public async Task HomeCountsClientsSumsThisMonthsInvoicesAndCountsSentQuotes()
        {
            using var setup = TestEnvironment.NewUserDatabase(out var dbPath);
            Seed(dbPath);
            // 18:00 on the last day of the current month, so F-2 checks that the month's sum
            // reaches its final day, while F-0 checks its first.
            var finDuMois = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddHours(-6);
            setup.Factures.Add(new Facture { NumeroFacture = "F-2", DateFacture = finDuMois, ClientId = setup.Clients.First().Id, TotalHT = 25m, TotalTTC = 30m });
            setup.SaveChanges();

            // The loop below stops once DevisEnAttente is non-zero or after 100 waits of 50 ms, 5
            // seconds in all.
            var home = new HomeViewModel(TestEnvironment.Reopen(dbPath));
            // The dashboard loads without being awaited; the quote count is set last.
            for (int i = 0; i < 100 && home.DevisEnAttente == 0; i++) await Task.Delay(50);

            // Expected: both clients; 150 as the TTC of F-1 (120) plus F-2 (30), the invoices
            // dated this month; one quote, D-1, the only "Envoyé".
            Assert.Equal(2, home.ClientsActifs);
            Assert.Equal(150m, home.ChiffreAffairesMois);
            Assert.Equal(1, home.DevisEnAttente);
        }

        [Fact]
        public void QuotesAreListedNewestFirstWithTheirClient()
        {
            using var setup = TestEnvironment.NewUserDatabase(out var dbPath);
            Seed(dbPath);

            // D-2 must come before D-1 because its date is later.
            var devis = new DevisViewModel(TestEnvironment.Reopen(dbPath));

            Assert.Equal(new[] { "D-2", "D-1" }, devis.ListeDevis.Select(d => d.NumeroDevis));
            Assert.All(devis.ListeDevis, d => Assert.Equal("Dupont", d.Client?.Nom));
        }

        [Fact]
        public async Task InvoicesAreListedWithTheirClientAndNotRepeatedOnASecondLoad()
        {
            using var setup = TestEnvironment.NewUserDatabase(out var dbPath);
            Seed(dbPath);
            var factures = new FactureViewModel(TestEnvironment.Reopen(dbPath));

            // InitializeAsync clears the list before refilling it, so the second call must leave
            // two invoices, not four.
            await factures.InitializeAsync();
            await factures.InitializeAsync();

            // The query does not sort invoices, so their numbers are sorted before comparing.
            Assert.Equal(new[] { "F-0", "F-1" }, factures.ListeFactures.Select(f => f.NumeroFacture).OrderBy(n => n));
            Assert.All(factures.ListeFactures, f => Assert.Equal("Dupont", f.Client?.Nom));
        }

        [Fact]
        public async Task InvoiceLoadsOfTwoViewModelsSharingTheContextDoNotOverlap()
        {
            using var setup = TestEnvironment.NewUserDatabase(out var dbPath);
            Seed(dbPath);
            using var partage = TestEnvironment.Reopen(dbPath);

            for (int i = 0; i < 20; i++)
            {
                var ancienne = new FactureViewModel(partage);
                var nouvelle = new FactureViewModel(partage);
                // Task.Run starts both loads on pool threads at once on one shared context; the
                // static semaphore in FactureViewModel must serialize them, and 20 rounds give
                // them many chances to overlap.
                await Task.WhenAll(Task.Run(ancienne.InitializeAsync), Task.Run(nouvelle.InitializeAsync));
                Assert.Equal(2, nouvelle.ListeFactures.Count);
            }
        }
    }
}
