using Microsoft.EntityFrameworkCore;
using EllaDex.Models;

namespace EllaDex.Data
{
    /// <summary>
    /// Base de données d'un utilisateur (&lt;utilisateur&gt;.db).
    /// </summary>
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// File name of the logged-in user's database, set by App before the context is created.
        /// </summary>
        public static string CurrentDatabaseFileName { get; set; } = string.Empty;

        /// <summary>
        /// Folder that holds the logged-in user's database, set by App beside the file name.
        /// </summary>
        public static string DatabaseBaseDirectory { get; set; } = string.Empty;

        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        public DbSet<Client> Clients { get; set; } = null!;
        public DbSet<ProduitService> ProduitsServices { get; set; } = null!;
        public DbSet<Facture> Factures { get; set; } = null!;
        public DbSet<Devis> Devis { get; set; } = null!;
        public DbSet<FactureRecue> FacturesRecues { get; set; } = null!;
    }
}
