using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EllaDex.Services.Export
{
    /// <summary>
    /// Service pour l'exportation de données vers le format CSV.
    /// </summary>
    public class CsvExporter
    {
        /// <summary>
        /// Exporte une collection d'objets vers un fichier CSV.
        /// </summary>
        /// <typeparam name="T">Le type des objets dans la collection.</typeparam>
        /// <param name="data">La collection d'objets à exporter.</param>
        /// <param name="filePath">Le chemin complet du fichier CSV de sortie.</param>
        public void ExportToCsv<T>(IEnumerable<T> data, string filePath)
        {
            // Null or empty data still creates the file, holding a single message line and no
            // header.
            if (data == null || !data.Any())
            {
                // Crée un fichier avec un message indiquant qu'il n'y a pas de données
                File.WriteAllText(filePath, "No data to export.");
                return;
            }

            // Columns come from the public instance properties of the declared type T, not the
            // runtime type of each item.
            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            var headerLine = string.Join(";", properties.Select(p => p.Name));

            var lines = new List<string> { headerLine };

            foreach (var item in data)
            {
                // Null values become empty fields: properties Id and Nom with values 3 and null
                // give "3;". A value holding a semicolon, a quote or a line break is quoted, its
                // quotes doubled.
                var line = string.Join(";", properties.Select(p => EchapperValeur(p.GetValue(item)?.ToString() ?? "")));
                lines.Add(line);
            }

            // Overwrites any existing file and writes UTF-8 with a byte-order mark.
            File.WriteAllLines(filePath, lines, Encoding.UTF8);
            System.Console.WriteLine($"Exportation de {typeof(T).Name} vers {filePath} terminée.");
        }

        private static string EchapperValeur(string valeur) =>
            valeur.IndexOfAny(new[] { ';', '"', '\r', '\n' }) < 0 ? valeur : "\"" + valeur.Replace("\"", "\"\"") + "\"";
    }
}
