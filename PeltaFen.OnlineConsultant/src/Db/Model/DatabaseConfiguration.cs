/*
 * Entity Framework settings of the local database, found by EF in the assembly of
 * DatabaseContext. The SQLite connection of the database names no provider factory of its own,
 * so its factory is given here; other connections name theirs.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;

namespace PeltaFen.OnlineConsultant.Db.Model
{
    public class DatabaseConfiguration : DbConfiguration
    {
        public DatabaseConfiguration()
        {
            SetProviderFactoryResolver(new ProviderFactoryResolver());
        }

        private class ProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                    return SQLiteFactory.Instance;
                return DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
