namespace EllaDex.Models
{
    /// <summary>
    /// Paramètres des devis, enregistrés dans Devis.json à côté de Softsettings.json.
    /// </summary>
    public class DevisModel
    {
        private const string FileName = "Devis.json";

        /// <summary>
        /// Texte du pied de page du devis.
        /// </summary>
        public string Mentions { get; set; } = string.Empty;

        public static DevisModel? Load() => UserSettingsFile.Load<DevisModel>(FileName);

        public void Save() => UserSettingsFile.Save(FileName, this);
    }
}
