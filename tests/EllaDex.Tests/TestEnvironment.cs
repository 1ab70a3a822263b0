using System.Runtime.CompilerServices;
using EllaDex.Data;
using Microsoft.EntityFrameworkCore;
using Xunit;

// The tests share one LocalApplicationData folder, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EllaDex.Tests
{
    internal static class TestEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "EllaDexTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Points LocalApplicationData (XDG_DATA_HOME on Linux) at a temporary folder before any
        /// test runs, so that no test touches the real one.
        /// </summary>
        [ModuleInitializer]
        internal static void PointLocalApplicationDataAtTemporaryFolder()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        }

        public static string DralaTix(string folder) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DralaTix", folder);

        public static string NewPath(string extension = ".db") => Path.Combine(Root, Guid.NewGuid().ToString("N") + extension);

        /// <summary>
        /// A user's database as App opens it: a new SQLite file, from RuntimeAppDbContextFactory,
        /// migrated.
        /// </summary>
        public static AppDbContext NewUserDatabase(out string dbPath)
        {
            dbPath = NewPath();
            var context = new RuntimeAppDbContextFactory().Create(dbPath);
            context.Database.Migrate();
            return context;
        }

        public static AppDbContext NewUserDatabase() => NewUserDatabase(out _);

        public static AppDbContext Reopen(string dbPath) => new RuntimeAppDbContextFactory().Create(dbPath);
    }
}
