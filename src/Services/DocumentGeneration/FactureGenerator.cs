/*
 * Builds a plain-text invoice from a Facture, a header and then one line per invoice line, writes
 * it to outputPath and opens that file with the shell's default program.
 */
using EllaDex.Models;
using System.IO;
using System.Diagnostics;

namespace EllaDex.Services.DocumentGeneration
{
    public class FactureGenerator
    {
        public void GenerateFacturePdf(Facture facture, string templatePath, string outputPath)
        {
            // Construction du contenu de la facture
            string content = $"Facture N°: {facture.NumeroFacture}\n" +
                             $"Date: {facture.DateFacture.ToShortDateString()}\n" +
                             $"Client: {facture.Client?.Nom ?? "N/A"}\n" +
                             $"Total TTC: {facture.TotalTTC:C}\n\n" +
                             "Détails des lignes:\n";

            foreach (var ligne in facture.Lignes)
            {
                // A missing product prints N/A; the :C format takes its currency symbol and
                // separators from the current culture.
                content += $"- {ligne.ProduitService?.Nom ?? "N/A"} x {ligne.Quantite} @ {ligne.PrixUnitaireFacture:C} = {ligne.TotalLigneTTC:C}\n";
            }

            // Écrire un fichier texte simple puis l'ouvrir
            File.WriteAllText(outputPath, content);
            // UseShellExecute lets the operating system pick the program associated with the
            // file's extension.
            Process.Start(new ProcessStartInfo(outputPath) { UseShellExecute = true });
        }
    }
}
