namespace EllaDex.Models
{
    /// <summary>
    /// Paramètres des factures, enregistrés dans Facture.json à côté de Softsettings.json.
    /// </summary>
    public class FactureModel
    {
        private const string FileName = "Facture.json";

        /// <summary>
        /// Texte du pied de page de la facture.
        /// </summary>
        public string Mentions { get; set; } = string.Empty;

        public static FactureModel? Load() => UserSettingsFile.Load<FactureModel>(FileName);

        public void Save() => UserSettingsFile.Save(FileName, this);
    }
}
