using System;
using System.IO;
using Microsoft.Win32;

namespace EllaDex
{
    public static class RegistryManager
    {
        private const string CompanyName = "DralaTix";
        private const string ApplicationName = "EllaDex";
        /// <summary>
        /// Under HKEY_CURRENT_USER, so writing needs no elevated rights.
        /// </summary>
        private const string RegistryKeyPath = @"SOFTWARE\" + CompanyName + "\\" + ApplicationName;
        private const string ExecutablePathValueName = "ExecutablePath";

        /// <summary>
        /// Écrit le chemin de l'exécutable actuel dans le registre Windows.
        /// Cette méthode est exécutée conditionnellement pour ne remplacer la valeur
        /// qu'en cas de chemin d'exécutable différent.
        /// </summary>
        public static void WriteExecutablePathConditionallyToRegistry()
        {
            try
            {
                // ProcessPath can be null when the process path cannot be determined.
                string? currentExecutablePath = Environment.ProcessPath;

                if (string.IsNullOrEmpty(currentExecutablePath))
                {
                    Console.WriteLine("Impossible d'obtenir le chemin de l'exécutable actuel (Environment.ProcessPath est vide ou null).");
                    return;
                }

                // Obtient le chemin complet normalisé en minuscules pour une comparaison robuste.
                string normalizedCurrentPath = Path.GetFullPath(currentExecutablePath).ToLowerInvariant();

                // CreateSubKey opens the key or creates it on first run.
                using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
                {
                    if (key != null)
                    {
                        // Lire le chemin existant dans le registre
                        string? existingPathInRegistry = key.GetValue(ExecutablePathValueName) as string;
                        string? normalizedExistingPath = null;

                        if (!string.IsNullOrEmpty(existingPathInRegistry))
                        {
                            // A stored value that is not a valid path throws here and ends up in
                            // the outer catch.
                            normalizedExistingPath = Path.GetFullPath(existingPathInRegistry).ToLowerInvariant();
                        }

                        // Comparer le chemin actuel avec le chemin existant dans le registre
                        // Écrire uniquement si le chemin est différent ou n'existe pas
                        if (string.IsNullOrEmpty(normalizedExistingPath) || !string.Equals(normalizedExistingPath, normalizedCurrentPath, StringComparison.OrdinalIgnoreCase))
                        {
                            // The stored value is the lowercased path, not the original casing.
                            key.SetValue(ExecutablePathValueName, normalizedCurrentPath); // Écrit le chemin normalisé
                            Console.WriteLine($"[Registry] Chemin de l'exécutable mis à jour dans le registre : '{normalizedCurrentPath}'.");
                        }
                        else
                        {
                            Console.WriteLine($"[Registry] Le chemin de l'exécutable est déjà présent et correct dans le registre : '{normalizedCurrentPath}'.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("[Registry] Impossible de créer ou d'ouvrir la clé de registre.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry failures are logged only; startup carries on.
                Console.WriteLine($"[Registry] Erreur lors de l'écriture dans le registre : {ex.Message}");
            }
        }

        /// <summary>
        /// Lit le chemin de l'exécutable depuis le registre Windows.
        /// </summary>
        /// <returns>Le chemin de l'exécutable, ou string.Empty si non trouvé.</returns>
        public static string ReadExecutablePathFromRegistry()
        {
            string registeredPath = string.Empty;
            try
            {
                // OpenSubKey is read-only and returns null when the key does not exist.
                using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
                {
                    if (key != null)
                    {
                        object? pathValue = key.GetValue(ExecutablePathValueName);
                        if (pathValue != null)
                        {
                            // Any value type is accepted and converted to text.
                            registeredPath = pathValue.ToString() ?? string.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Registry] Erreur lors de la lecture du registre : {ex.Message}");
            }
            // An empty string covers a missing key, a missing value and any read error alike.
            return registeredPath;
        }
    }
}
