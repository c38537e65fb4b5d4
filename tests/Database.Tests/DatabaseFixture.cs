/*
 * Shared set-up of the database tests: a temporary DataDirectory for the SQLite file that the
 * DatabaseContext connection string of the program's app.config names, a database made anew from
 * the program's own creation scripts, the WPF type names Mono lacks (WpfTypes), and a Fact that
 * skips where SQLite has no native library.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using PeltaFen.OnlineConsultant.Db;
using PeltaFen.OnlineConsultant.Db.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Database.Tests
{
    /// <summary>
    /// A test that opens the database; skipped on a CPU for which the SQLite package ships no
    /// native library (SQLite.Interop.dll exists for x86 and x64 only).
    /// </summary>
    public sealed class DbFactAttribute : FactAttribute
    {
        public DbFactAttribute()
        {
            var cpu = RuntimeInformation.ProcessArchitecture;
            if (cpu != Architecture.X64 && cpu != Architecture.X86)
                Skip = "Stub.System.Data.SQLite.Core.NetStandard ships no SQLite.Interop.dll for " + cpu;
        }
    }

    public abstract class DatabaseTest : IDisposable
    {
        protected readonly string Directory;

        static DatabaseTest()
        {
            WpfTypes.Install();
        }

        protected DatabaseTest()
        {
            Directory = Path.Combine(Path.GetTempPath(), "Database.Tests." + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
            AppDomain.CurrentDomain.SetData("DataDirectory", Directory);
        }

        /// <summary>
        /// The create, modify and init scripts joined in AppManager.CreateIfNotExists's order, read
        /// from the program's WPF resources (PeltaFen.OnlineConsultant.g.resources), which
        /// Application.GetResourceStream reads by pack URI.
        /// </summary>
        protected static string ReadScript()
        {
            var assembly = typeof(DatabaseContext).Assembly;
            using (var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                var resources = reader.Cast<DictionaryEntry>().ToDictionary(e => (string)e.Key, e => (Stream)e.Value);
                return string.Join(Environment.NewLine, new[] { "Create", "Modify", "Init" }
                    .Select(name => new StreamReader(resources["db/model/dbmodel." + name.ToLowerInvariant() + ".sqlce"]).ReadToEnd()));
            }
        }

        /// <summary>
        /// Makes the database the way AppManager.CreateIfNotExists does.
        /// </summary>
        protected static void CreateDatabase()
        {
            using (var context = new DatabaseContext())
            {
                var helper = new SqlCeDbHelper();
                helper.CreateDb((System.Data.SQLite.SQLiteConnection)context.Database.Connection, ReadScript());
            }
        }

        public void Dispose()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }
}
