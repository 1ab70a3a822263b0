/*
 * Tests InitializationViewModel: a full run for "alice" must create the templates folder, the
 * settings file, an empty migrated alice.db and a Logo.jpeg, and end at progress 100; a run before
 * Initialize must throw.
 */
using EllaDex.Data;
using EllaDex.Models;
using EllaDex.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace EllaDex.Tests
{
    public class InitializationTests
    {
        // As App registers the factory that InitializationViewModel resolves.
        private static InitializationViewModel Create() =>
            new InitializationViewModel(new ServiceCollection().AddSingleton<RuntimeAppDbContextFactory>().BuildServiceProvider().GetRequiredService<IServiceScopeFactory>());

        [Fact]
        public async Task InitialisationCreatesFoldersSettingsDatabaseAndLogo()
        {
            string settingsFile = Path.Combine(TestEnvironment.DralaTix("User"), "Softsettings.json");
            // Removed first, so the assertion below proves that InitializeApplication wrote the
            // file.
            if (File.Exists(settingsFile)) File.Delete(settingsFile);
            var settings = new SoftSettingsModel { DatabaseDirectory = TestEnvironment.NewPath(string.Empty), LogosPath = TestEnvironment.NewPath(string.Empty) };
            var initialisation = Create();
            initialisation.Initialize("alice", settings);

            await initialisation.InitializeApplication();

            Assert.True(Directory.Exists(settings.TemplatesPath));
            Assert.True(File.Exists(settingsFile));
            // Counts of 0 instead of an error show that the Clients and FacturesRecues tables were
            // created.
            using (var context = TestEnvironment.Reopen(Path.Combine(settings.DatabaseDirectory, "alice.db")))
            {
                Assert.Equal(0, context.Clients.Count());
                Assert.Equal(0, context.FacturesRecues.Count());
            }
            Assert.True(File.Exists(Path.Combine(settings.LogosPath, "Logo.jpeg")));
            Assert.Equal(100, initialisation.ProgressValue);
        }

        [Fact]
        public async Task InitialisationBeforeInitializeThrows()
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() => Create().InitializeApplication());
        }
    }
}
