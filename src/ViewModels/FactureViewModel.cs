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

        // Un chargement à la fois : le AppDbContext partagé refuse une deuxième opération en cours.
        private static readonly SemaphoreSlim _chargementEnCours = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Called by FactureView when it is loaded and when it is given a new view model. The list
        /// is emptied first, so a second call does not repeat rows.
        /// </summary>
        public async Task InitializeAsync()
        {
            await _chargementEnCours.WaitAsync();
            try
            {
                var factures = await _context.Factures.Include(f => f.Client).ToListAsync();
                ListeFactures.Clear();
                foreach (var facture in factures)
                {
                    ListeFactures.Add(facture);
                }
            }
            finally
            {
                _chargementEnCours.Release();
            }
        }
    }
}
