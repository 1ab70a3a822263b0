/*
 * Tests ClientViewModel against a real SQLite file: adding, searching, editing and deleting
 * clients, each checked in FilteredClients and by reading the file back through a fresh context,
 * plus one check of ClientDataService. Each test builds its own database with TestEnvironment,
 * keeping one context for setup and handing the view model another one opened on the same path.
 */
using EllaDex.Models;
using EllaDex.Services.DataAccess;
using EllaDex.ViewModels;
using Xunit;

namespace EllaDex.Tests
{
    public class ClientTests
    {
        [Fact]
        public void AClientAddedIsListedAndSavedAndABlankNameAddsNothing()
        {
            // setup stays open for the whole test, while the view model gets its own context on
            // dbPath, so the two never share a change tracker.
            using var setup = TestEnvironment.NewUserDatabase(out var dbPath);
            var clients = new ClientViewModel(TestEnvironment.Reopen(dbPath));

            // A name of spaces only must be refused: after the add command, FilteredClients must
            // still be empty.
            clients.NouveauClientNom = "   ";
            clients.AddClientCommand.Execute(null);
            Assert.Empty(clients.FilteredClients);

            clients.ShowNewClientFormCommand.Execute(null);
            clients.NouveauClientNom = "Dupont";
            clients.NouveauClientEmail = "dupont@example.fr";
            clients.NouveauClientVille = "Lyon";
            clients.AddClientCommand.Execute(null);

            // The add must list exactly one client and hide the form that ShowNewClientFormCommand
            // opened.
            Assert.Equal("Dupont", Assert.Single(clients.FilteredClients).Nom);
            Assert.False(clients.IsNewClientFormVisible);
            // A fresh context reads the row back from the file, proving the add was saved and not
            // only kept in memory.
            using var check = TestEnvironment.Reopen(dbPath);
            var saved = Assert.Single(check.Clients);
            Assert.Equal(("Dupont", "dupont@example.fr", "Lyon"), (saved.Nom, saved.Email, saved.Ville));
        }

        [Fact]
        public void SearchMatchesPartOfANameOrAnEmailWhateverItsCase()
        {
            using var setup = TestEnvironment.NewUserDatabase(out var dbPath);
            setup.Clients.AddRange(
                new Client { Nom = "Dupont", Email = "contact@dupont.fr" },
                new Client { Nom = "Martin", Email = "Compta@ACME.fr" });
            setup.SaveChanges();
            var clients = new ClientViewModel(TestEnvironment.Reopen(dbPath));

            clients.SearchText = "UPON";
            Assert.Equal("Dupont", Assert.Single(clients.FilteredClients).Nom);

            clients.SearchText = "acme";
            Assert.Equal("Martin", Assert.Single(clients.FilteredClients).Nom);

            clients.SearchText = "";
            Assert.Equal(2, clients.FilteredClients.Count);
        }

        [Fact]
        public void AnEditIsSavedAndADeletionRemovesTheClient()
        {
            using var setup = TestEnvironment.NewUserDatabase(out var dbPath);
            setup.Clients.Add(new Client { Nom = "Dupont", Email = "a@b.fr" });
            setup.SaveChanges();
            var clients = new ClientViewModel(TestEnvironment.Reopen(dbPath));

            clients.SelectedClient = clients.FilteredClients[0];
            clients.ModifierClientCommand.Execute(null);
            Assert.True(clients.IsEditingClient);
            clients.EditedClientNom = "Dupont et Fils";
            clients.SauvegarderModificationCommand.Execute(null);

            using (var check = TestEnvironment.Reopen(dbPath))
            {
                Assert.Equal("Dupont et Fils", Assert.Single(check.Clients).Nom);
            }

            // The client is selected again before deleting, and the deletion must empty both the
            // list and the file.
            clients.SelectedClient = clients.FilteredClients[0];
            clients.SupprimerClientCommand.Execute(null);

            Assert.Empty(clients.FilteredClients);
            using (var check = TestEnvironment.Reopen(dbPath))
            {
                Assert.Empty(check.Clients);
            }
        }

        [Fact]
        public async Task ClientDataServiceReturnsAClientItAdded()
        {
            using var context = TestEnvironment.NewUserDatabase();
            var service = new ClientDataService(context);

            await service.AddClientAsync(new Client { Nom = "Durand" });

            Assert.Equal("Durand", Assert.Single(await service.GetAllClientsAsync()).Nom);
        }
    }
}
