/*
 * Customer row of the Clients table; only Nom is required, and every property from Email to TVA
 * may stay null.
 */
namespace EllaDex.Models
{
    public class Client
    {
        public int Id { get; set; }
        public string Nom { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string? Telephone { get; set; }
        public string? Adresse { get; set; }
        public string? Ville { get; set; }
        public string? CodePostal { get; set; }
        public string? Pays { get; set; }
        public string? SirenSiret { get; set; }
        public string? TVA { get; set; }
    }
}
