/*
 * Checks and lowers product stock in the database through AppDbContext. DecreaseStock only counts
 * rows whose Type is Produit: any other id, including one that does not exist, reports success
 * with no change. GetCurrentStock looks up any row and returns 0 when none is found.
 */
using Microsoft.EntityFrameworkCore;
using EllaDex.Data;
using System.Threading.Tasks;

namespace EllaDex.Services.StockManagement
{
    public class StockManager
    {
        private readonly AppDbContext _context;

        public StockManager(AppDbContext context)
        {
            _context = context;
        }

        public async Task<bool> DecreaseStock(int produitServiceId, int quantity)
        {
            var produit = await _context.ProduitsServices.FirstOrDefaultAsync(p => p.Id == produitServiceId && p.Type == "Produit");
            if (produit == null)
            {
                System.Console.WriteLine($"StockManager: Produit ID {produitServiceId} non trouvé ou n'est pas un produit.");
                return true; // Considérer un service comme ayant un "stock" infini
            }

            // Equal stock passes: with 5 in stock and 5 requested, stock becomes 0.
            if (produit.Stock < quantity)
            {
                System.Console.WriteLine($"StockManager: Stock insuffisant pour {produit.Nom}. Disponible: {produit.Stock}, Requis: {quantity}");
                return false; // Stock insuffisant
            }

            produit.Stock -= quantity;
            // The decrement is persisted only here, so a false return leaves the row unchanged.
            await _context.SaveChangesAsync();

            System.Console.WriteLine($"StockManager: Stock de {produit.Nom} décrémenté. Nouveau stock: {produit.Stock}");
            return true; // Décrément réussi
        }

        public async Task<int> GetCurrentStock(int produitServiceId)
        {
            var produit = await _context.ProduitsServices.FirstOrDefaultAsync(p => p.Id == produitServiceId);
            // A missing id and an item with zero stock both give 0.
            return produit?.Stock ?? 0;
        }
    }
}
