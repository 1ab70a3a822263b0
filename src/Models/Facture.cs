/*
 * Invoice and its lines. A Facture belongs to one Client; its Lignes are stored in the
 * LigneFacture table through FactureId, and each line points to a ProduitService with its own
 * quantity, unit price and TTC line total.
 */
using System;
using System.Collections.Generic;

namespace EllaDex.Models
{
    public class Facture
    {
        public int Id { get; set; }
        public string NumeroFacture { get; set; } = string.Empty;
        public DateTime DateFacture { get; set; }
        public int ClientId { get; set; }
        public Client? Client { get; set; }
        public List<LigneFacture> Lignes { get; set; } = new List<LigneFacture>();
        public decimal TotalHT { get; set; }
        public decimal TotalTTC { get; set; }
    }

    public class LigneFacture
    {
        public int Id { get; set; }
        public int FactureId { get; set; }
        public int ProduitServiceId { get; set; }
        public ProduitService? ProduitService { get; set; }
        public int Quantite { get; set; }
        public decimal PrixUnitaireFacture { get; set; }
        public decimal TotalLigneTTC { get; set; }
    }
}
