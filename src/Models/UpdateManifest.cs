namespace EllaDex.Models
{
    /// <summary>
    /// Contenu du fichier update.json du serveur de mise à jour.
    /// </summary>
    public class UpdateManifest
    {
        public string LatestVersion { get; set; } = string.Empty;
        public string DownloadUrl { get; set; } = string.Empty;
    }
}
