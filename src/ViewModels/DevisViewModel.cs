/*
 * Lists every quote of the user's database, newest first, with its client loaded, filling the list
 * once in the constructor.
 */
using Microsoft.EntityFrameworkCore;
using EllaDex.Data;
using EllaDex.Models;
using System.Collections.ObjectModel;
using System.Linq;

namespace EllaDex.ViewModels
{
    public partial class DevisViewModel : BaseViewModel
    {
        private readonly AppDbContext _context;

        public ObservableCollection<Devis> ListeDevis { get; } = new ObservableCollection<Devis>();

        public DevisViewModel(AppDbContext context)
        {
            _context = context;
            // The list is complete when the constructor returns, so callers can read ListeDevis
            // without awaiting anything.
            LoadDevis();
        }

        private void LoadDevis()
        {
            // Les devis les plus récents en premier, avec leur client.
            foreach (var devis in _context.Devis.Include(d => d.Client).OrderByDescending(d => d.DateDevis).ToList())
            {
                ListeDevis.Add(devis);
            }
        }
    }
}
