/*
 * Received invoice with a Guid key, its TTC amount, date, reference, and a file path and file
 * name.
 */
using System;

namespace EllaDex.Models
{
    public class FactureRecue
    {
        public Guid Id { get; set; }
        public decimal MontantTTC { get; set; }
        public DateTime Date { get; set; }
        public string Reference { get; set; } = string.Empty;
        public string CheminFichier { get; set; } = string.Empty;
        public string NomFichier { get; set; } = string.Empty;
    }
}
