/*
 * Application settings read from and written to Softsettings.json through UserSettingsFile. Each
 * property carries a default, and since System.Text.Json sets only the properties present in the
 * file, a file that lacks a setting keeps its default. LoadFromFile never throws: any exception
 * while reading is written to the console and yields a fresh default instance.
 */
using System;

namespace EllaDex.Models
{
    /// <summary>
    /// Paramètres du logiciel, enregistrés dans LocalApplicationData\DralaTix\User\Softsettings.json.
    /// </summary>
    public class SoftSettingsModel
    {
        private const string FileName = "Softsettings.json";

        public string DatabaseDirectory { get; set; } = UserSettingsFile.DralaTixPath("Data");
        public string TemplatesPath { get; set; } = UserSettingsFile.DralaTixPath("Templates");
        public string LogosPath { get; set; } = UserSettingsFile.DralaTixPath("Logos");
        public string DefaultBackupPath { get; set; } = string.Empty;
        public string SelectedTheme { get; set; } = "Clair";
        public string SelectedLanguage { get; set; } = "Français";
        public bool ShowNotifications { get; set; } = true;
        public string DefaultLogoFileName { get; set; } = "Logo.jpeg";
        public string UserDatabaseFileName { get; set; } = "Private.db";
        public string DefaultQuoteTemplateFileName { get; set; } = string.Empty;
        public string DefaultInvoiceTemplateFileName { get; set; } = string.Empty;
        /// <summary>
        /// Computed when the instance is built: an instance made during 2027 starts the fiscal year
        /// on 1 January 2027, unless a value read from the file replaces it.
        /// </summary>
        public DateTime FiscalYearStartDate { get; set; } = new DateTime(DateTime.Today.Year, 1, 1);

        /// <summary>
        /// A missing or unreadable file gives the default settings.
        /// </summary>
        public static SoftSettingsModel LoadFromFile()
        {
            try
            {
                return UserSettingsFile.Load<SoftSettingsModel>(FileName) ?? new SoftSettingsModel();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Erreur lors du chargement de Softsettings.json : {ex.Message}");
                return new SoftSettingsModel();
            }
        }

        public void Save() => UserSettingsFile.Save(FileName, this);
    }
}
