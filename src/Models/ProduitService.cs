/*
 * Catalogue entry. Type holds "Produit" or "Service"; TauxTVA and both prices are plain text, such
 * as "20%", and Stock may be null.
 */
namespace EllaDex.Models
{
    public class ProduitService
    {
        public int Id { get; set; }
        public string Nom { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? CodeArticle { get; set; }
        public string Type { get; set; } = "Produit"; // "Produit" ou "Service"
        public string? TauxTVA { get; set; } // ex: "20%"
        public string? PrixUnitaireHT { get; set; }
        public string? PrixTTC { get; set; }
        public int? Stock { get; set; }
    }
}
