/*
 * Entity Framework Core context for the database shared by all users, exposing only the Users
 * table; its connection options come from whoever constructs it.
 */
using Microsoft.EntityFrameworkCore;
using EllaDex.Models;

namespace EllaDex.Data
{
    /// <summary>
    /// Base partagée des utilisateurs (Private.db).
    /// </summary>
    public class UserDbContext : DbContext
    {
        public UserDbContext(DbContextOptions<UserDbContext> options) : base(options)
        {
        }

        public DbSet<User> Users { get; set; } = null!;
    }
}
