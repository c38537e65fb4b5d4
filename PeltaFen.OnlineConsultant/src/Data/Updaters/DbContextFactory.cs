using PeltaFen.Updater.Db;
using PeltaFen.OnlineConsultant.Db.Model;

namespace PeltaFen.OnlineConsultant.Data.Updaters
{
    /// <summary>
    /// Создает контексты базы данных.
    /// </summary>
    internal class DbContextFactory : IDbContextFactory<DatabaseContext>
    {
        /// <summary>
        /// Создает новый контекст базы данных.
        /// </summary>
        public DatabaseContext CreateDbContext()
        {
            // Each call returns a new context, and the caller owns it and must dispose of it.
            return new DatabaseContext();
        }
    }
}
