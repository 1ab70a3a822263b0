/*
 * Quote row tied to one Client by ClientId; Client is filled only when a query includes it, as
 * DevisViewModel does.
 */
using System;

namespace EllaDex.Models
{
    public class Devis
    {
        public int Id { get; set; }
        public string NumeroDevis { get; set; } = string.Empty;
        public DateTime DateDevis { get; set; }
        public int ClientId { get; set; }
        public Client? Client { get; set; }
        public decimal TotalTTC { get; set; }
        public string Statut { get; set; } = string.Empty; // ex: "Envoyé"
    }
}
