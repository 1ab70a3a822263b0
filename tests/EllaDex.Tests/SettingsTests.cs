/*
 * Round-trips the settings models through their JSON files in the redirected DralaTix User folder,
 * checking saved values and what loading returns when a file is missing or unreadable.
 */
using EllaDex.Models;
using Xunit;

namespace EllaDex.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The file SoftSettingsModel.Save writes to, which the first test corrupts in place.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(TestEnvironment.DralaTix("User"), "Softsettings.json");

        [Fact]
        public void SavedSettingsLoadBackAndAnUnreadableFileGivesDefaults()
        {
            var settings = new SoftSettingsModel { SelectedTheme = "Sombre", ShowNotifications = false, FiscalYearStartDate = new DateTime(2026, 7, 1) };
            settings.Save();

            var loaded = SoftSettingsModel.LoadFromFile();
            Assert.Equal(("Sombre", false, new DateTime(2026, 7, 1)), (loaded.SelectedTheme, loaded.ShowNotifications, loaded.FiscalYearStartDate));

            // With malformed JSON, LoadFromFile returns a default model instead of throwing.
            File.WriteAllText(SettingsFile, "{ pas du json");
            var defaults = SoftSettingsModel.LoadFromFile();
            Assert.Equal(("Clair", true, "Private.db"), (defaults.SelectedTheme, defaults.ShowNotifications, defaults.UserDatabaseFileName));
        }

        [Fact]
        public void QuoteAndInvoiceSettingsLoadNullWhenAbsentAndLoadBackWhatWasSaved()
        {
            // Tests share one folder, so files left by an earlier test are removed before
            // expecting Load to return null.
            foreach (var file in new[] { "Devis.json", "Facture.json" }.Select(f => Path.Combine(TestEnvironment.DralaTix("User"), f)).Where(File.Exists))
            {
                File.Delete(file);
            }
            Assert.Null(DevisModel.Load());
            Assert.Null(FactureModel.Load());

            new DevisModel { Mentions = "Devis valable 30 jours" }.Save();
            new FactureModel { Mentions = "Paiement à 30 jours" }.Save();

            Assert.Equal("Devis valable 30 jours", DevisModel.Load()?.Mentions);
            Assert.Equal("Paiement à 30 jours", FactureModel.Load()?.Mentions);
        }
    }
}
