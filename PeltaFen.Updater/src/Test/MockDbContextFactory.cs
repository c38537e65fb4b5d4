using PeltaFen.Updater.Db;

namespace PeltaFen.Updater.Test
{
	/// <summary>
	/// Provides functionality for creating a database context object.
	/// </summary>
	public class MockDbContextFactory<TDbContext> : IDbContextFactory<TDbContext>
	{
		/// <summary>
		/// Create instance of the database context.
		/// </summary>
		/// <returns>default value of the database context type</returns>
		public TDbContext CreateDbContext()
		{
			return default(TDbContext);
		}
	}
}
