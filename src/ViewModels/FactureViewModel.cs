using Microsoft.EntityFrameworkCore;
using EllaDex.Data;
using EllaDex.Models;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EllaDex.ViewModels
{
    public partial class FactureViewModel : BaseViewModel
    {
        private readonly AppDbContext _context;

        public ObservableCollection<Facture> ListeFactures { get; } = new ObservableCollection<Facture>();

        public FactureViewModel(AppDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Called by FactureView each time it is loaded. The list is emptied first, so a second
        /// call does not repeat rows.
        /// </summary>
        public async Task InitializeAsync()
        {
            var factures = await _context.Factures.Include(f => f.Client).ToListAsync();
            ListeFactures.Clear();
            foreach (var facture in factures)
            {
                ListeFactures.Add(facture);
            }
        }
    }
}
