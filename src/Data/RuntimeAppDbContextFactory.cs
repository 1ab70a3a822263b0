using Microsoft.EntityFrameworkCore;

namespace EllaDex.Data
{
    /// <summary>
    /// Crée le AppDbContext de la base SQLite d'un utilisateur, dont le chemin n'est connu qu'après
    /// la connexion.
    /// </summary>
    public class RuntimeAppDbContextFactory
    {
        public AppDbContext Create(string dbPath)
        {
            var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();
            optionsBuilder.UseSqlite($"Data Source={dbPath}");
            return new AppDbContext(optionsBuilder.Options);
        }
    }
}
