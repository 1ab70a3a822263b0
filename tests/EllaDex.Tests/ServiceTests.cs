/*
 * Checks service-layer behaviour against real files and a migrated SQLite database: stock
 * decrements, CSV export, invoice text output and where user databases are placed. Every path
 * comes from TestEnvironment, so all writes land under its temporary folder.
 */
using System.ComponentModel;
using EllaDex.Models;
using EllaDex.Services;
using EllaDex.Services.DocumentGeneration;
using EllaDex.Services.Export;
using EllaDex.Services.StockManagement;
using Xunit;

namespace EllaDex.Tests
{
    public class ServiceTests
    {
        [Fact]
        public async Task StockGoesDownOnlyForAProductWithEnoughStock()
        {
            using var context = TestEnvironment.NewUserDatabase();
            var produit = new ProduitService { Nom = "Vis", Type = "Produit", Stock = 5 };
            var service = new ProduitService { Nom = "Pose", Type = "Service", Stock = 0 };
            context.ProduitsServices.AddRange(produit, service);
            // Saving assigns the Ids that the StockManager calls below look up.
            context.SaveChanges();
            var stock = new StockManager(context);

            Assert.True(await stock.DecreaseStock(produit.Id, 3));
            Assert.Equal(2, await stock.GetCurrentStock(produit.Id));

            // Asking for more than the remaining 2 fails and leaves the stock at 2 rather than
            // taking it negative.
            Assert.False(await stock.DecreaseStock(produit.Id, 3));
            Assert.Equal(2, await stock.GetCurrentStock(produit.Id));

            // A Service-type item with zero stock and an Id that matches no row (999) are both
            // expected to report success, and an unknown Id reads as stock 0.
            Assert.True(await stock.DecreaseStock(service.Id, 10));
            Assert.True(await stock.DecreaseStock(999, 1));
            Assert.Equal(0, await stock.GetCurrentStock(999));
        }

        private record Ligne(int Id, string? Nom);

        [Fact]
        public void CsvHasAHeaderOfThePropertiesAndOneRowAnItem()
        {
            string path = TestEnvironment.NewPath(".csv");

            new CsvExporter().ExportToCsv(new[] { new Ligne(1, "Vis"), new Ligne(2, null) }, path);

            // The header is the property names joined by semicolons, and a null Nom becomes an
            // empty field.
            Assert.Equal(new[] { "Id;Nom", "1;Vis", "2;" }, File.ReadAllLines(path));

            // Exporting again to the same path replaces the file, so only the new header and one
            // row are expected.
            new CsvExporter().ExportToCsv(new[] { new Ligne(3, "Vis; \"6 mm\"") }, path);

            // A value holding the separator or quotes is wrapped in quotes, with each inner quote
            // doubled.
            Assert.Equal(new[] { "Id;Nom", "3;\"Vis; \"\"6 mm\"\"\"" }, File.ReadAllLines(path));
        }

        [Fact]
        public void CsvOfNoDataSaysSo()
        {
            string path = TestEnvironment.NewPath(".csv");

            new CsvExporter().ExportToCsv(Array.Empty<Ligne>(), path);

            // An empty sequence still creates the file, holding only this message and no header.
            Assert.Equal("No data to export.", File.ReadAllText(path));
        }

        private static string[] Generate(Facture facture)
        {
            string path = TestEnvironment.NewPath(".txt");
            try
            {
                new FactureGenerator().GenerateFacturePdf(facture, string.Empty, path);
            }
            catch (Win32Exception)
            {
                // Opening the written file has no program to do it here.
            }
            return File.ReadAllLines(path);
        }

        [Fact]
        public void InvoiceFileHoldsNumberClientAndOneLineAnInvoiceLine()
        {
            var lignes = new List<LigneFacture>
            {
                new LigneFacture { ProduitService = new ProduitService { Nom = "Vis" }, Quantite = 2 },
                new LigneFacture { Quantite = 1 },
            };

            var lines = Generate(new Facture { NumeroFacture = "F-007", Client = new Client { Nom = "Dupont" }, Lignes = lignes });

            Assert.Contains("Facture N°: F-007", lines);
            Assert.Contains("Client: Dupont", lines);
            var details = lines.Where(l => l.StartsWith("- ")).ToList();
            Assert.Equal(2, details.Count);
            Assert.StartsWith("- Vis x 2 @ ", details[0]);
            // A line with no ProduitService prints N/A for its name.
            Assert.StartsWith("- N/A x 1 @ ", details[1]);

            // A Facture with no Client likewise prints N/A.
            Assert.Contains("Client: N/A", Generate(new Facture { NumeroFacture = "F-008" }));
        }

        [Fact]
        public void UserDatabasePathIsInTheSettingsFolderOrElseInTheDataFolder()
        {
            string directory = Path.Combine(TestEnvironment.NewPath(string.Empty), "bases");

            string path = new UserDatabaseService(new SoftSettingsModel { DatabaseDirectory = directory }).GetUserDbPath("alice");

            Assert.Equal(Path.Combine(directory, "alice.db"), path);
            // GetUserDbPath is expected to create the configured folder when it does not exist
            // yet.
            Assert.True(Directory.Exists(directory));

            string fallback = new UserDatabaseService(new SoftSettingsModel { DatabaseDirectory = "" }).GetUserDbPath("bob");

            // An empty DatabaseDirectory falls back to the Data folder under LocalApplicationData,
            // which TestEnvironment has redirected.
            Assert.Equal(Path.Combine(TestEnvironment.DralaTix("Data"), "bob.db"), fallback);
        }
    }
}
