namespace PeltaFen.Updater.Db
{
    /// <summary>Db context factory</summary>
    /// <typeparam name="TDbContext">Database context type</typeparam>
    public interface IDbContextFactory<TDbContext>
    {
        /// <summary>Create new instance of db context</summary>
        TDbContext CreateDbContext();
    }
}
