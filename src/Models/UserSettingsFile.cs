using System;
using System.IO;
using System.Text.Json;

namespace EllaDex.Models
{
    /// <summary>
    /// Dossiers de l'application sous LocalApplicationData\DralaTix, et fichiers JSON des
    /// paramètres rangés dans son sous-dossier User.
    /// </summary>
    internal static class UserSettingsFile
    {
        public static string DralaTixPath(string folder) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DralaTix", folder);

        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        public static T? Load<T>(string fileName) where T : class
        {
            string path = Path.Combine(DralaTixPath("User"), fileName);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) : null;
        }

        public static void Save<T>(string fileName, T value)
        {
            string folder = DralaTixPath("User");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, fileName), JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
