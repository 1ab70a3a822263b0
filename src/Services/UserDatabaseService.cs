using EllaDex.Models;
using System;
using System.IO;

namespace EllaDex.Services
{    /// <summary>
     /// Service spécialisé pour gérer les bases de données par utilisateur
     /// Contient la logique de chemin des fichiers pour chaque utilisateur
     /// </summary>
    public class UserDatabaseService : IUserDatabaseService
    {
        private SoftSettingsModel _softSettings;
        private string _currentUsername = string.Empty;

        public UserDatabaseService(SoftSettingsModel softSettings)
        {
            _softSettings = softSettings;
        }

        /// <summary>
        /// Obtient le chemin de la base de données pour un utilisateur spécifique
        /// </summary>
        public string GetUserDbPath(string username)
        {
            // S'assurer que _softSettings n'est pas null
            if (_softSettings == null || string.IsNullOrEmpty(_softSettings.DatabaseDirectory))
            {
                // Utiliser un répertoire par défaut
                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Missing settings or an empty directory are replaced by a fallback under
                // LocalApplicationData\DralaTix\Data. The replacement is kept, so later calls
                // reuse it.
                _softSettings = new SoftSettingsModel
                {
                    DatabaseDirectory = Path.Combine(appDataPath, "DralaTix", "Data")
                };
            }

            // The username is used unchanged as the file name: "demo" gives <directory>\demo.db,
            // so each distinct name maps to its own database file.
            string directory = _softSettings.DatabaseDirectory;

            // S'assurer que le répertoire existe
            if (!Directory.Exists(directory))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(directory);
            }

            // Construire le nom de fichier basé sur le nom d'utilisateur
            string fileName = $"{username}.db";

            // Retourner le chemin complet
            return Path.Combine(directory, fileName);
        }        /// <summary>
                 /// Définit l'utilisateur actuellement connecté
                 /// </summary>
        public void SetCurrentUsername(string username)
        {
            // The name is stored as given. GetCurrentUsername returns an empty string until this
            // is called.
            _currentUsername = username;
        }

        /// <summary>
        /// Obtient le nom d'utilisateur actuellement connecté
        /// </summary>
        public string GetCurrentUsername()
        {
            return _currentUsername;
        }
    }
}
