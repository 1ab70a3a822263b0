/*
 * Reads and adds Client rows through an injected AppDbContext, awaiting Entity Framework Core so
 * each call's query or insert has reached the database when its task completes.
 */
using Microsoft.EntityFrameworkCore;
using EllaDex.Data;
using EllaDex.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EllaDex.Services.DataAccess
{
    public class ClientDataService
    {
        private readonly AppDbContext _context;

        public ClientDataService(AppDbContext context)
        {
            _context = context;
        }

        public async Task<List<Client>> GetAllClientsAsync()
        {
            return await _context.Clients.ToListAsync();
        }

        public async Task AddClientAsync(Client client)
        {
            _context.Clients.Add(client);
            // Add only stages the entity; nothing is written until this save.
            await _context.SaveChangesAsync();
        }
    }
}
