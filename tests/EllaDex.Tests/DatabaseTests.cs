/*
 * Checks that a fresh user database file migrates through the UserDb migration and that a user
 * row, with its key, flag and validation date, reads back unchanged from a second context.
 */
using EllaDex.Data;
using EllaDex.Models;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace EllaDex.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void NewPrivateDatabaseMigratesAndKeepsAUser()
        {
            string dbPath = TestEnvironment.NewPath();
            // As App registers UserDbContext.
            UserDbContext Open() => new UserDbContext(new DbContextOptionsBuilder<UserDbContext>().UseSqlite($"Data Source={dbPath}").Options);
            var validation = new DateTime(2026, 3, 4, 10, 30, 0);

            using (var context = Open())
            {
                // Migrate creates the Users table on the empty file; without it, the Add and
                // SaveChanges below would find no table.
                context.Database.Migrate();
                context.Users.Add(new User { Login = "alice", PasswordHash = "hash", UserKey = "KEY-1", IsKeyValidated = true, LastKeyValidationDate = validation });
                context.SaveChanges();
            }

            // A second context has to read the row from the file, because the first one would hand
            // back its tracked entity.
            using (var context = Open())
            {
                var user = context.Users.Single(u => u.Login == "alice");
                Assert.Equal("hash", user.PasswordHash);
                Assert.Equal("KEY-1", user.UserKey);
                Assert.True(user.IsKeyValidated);
                Assert.Equal(validation, user.LastKeyValidationDate);
            }
        }
    }
}
