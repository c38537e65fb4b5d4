using System;
using System.Linq;
using PeltaFen.Updater.Db;
namespace PeltaFen.Updater.Test
{

	/// <summary>
	/// Provides functionality for updating data in a local database from a remote data source.
	/// </summary>
	public class MockDbEntitiesUpdater<TDbContext> : DbEntitiesUpdater<TDbContext>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MockDbEntitiesUpdater{TDbContext}"/> class.
		/// </summary>
		public MockDbEntitiesUpdater()
			: base(new MockDbContextFactory<TDbContext>())
		{}

		/// <summary>
		/// Check for the existence of updates.
		/// </summary>
		/// <returns>Returns an object describing the various versions of the application and the result of operation.</returns>
		protected override CheckCompletedEventArgs DoCheck()
		{
			return CheckResult;

		}

		/// <summary>
		/// Perform update
		/// </summary>
		/// <returns>Returns an <see cref="CompletedEventArgs"/> object describing the result of the operation.</returns>
		protected override CompletedEventArgs DoUpdate()
		{
			LastUpdate = DateTime.Now;
			UpdateInfo = UpdateInfoResult;

			return UpdateResult ?? new CompletedEventArgs(CompletionStatus.Success);
		}

		/// <summary>
		/// Gets or sets check operation resuilt
		/// </summary>
		public CheckCompletedEventArgs CheckResult { get; set; }

		/// <summary>
		/// Gets or sets update operation resuilt
		/// </summary>
		public CompletedEventArgs UpdateResult { get; set; }


		/// <summary>
		/// Gets or sets update information
		/// </summary>
		public UpdateEntitiesInfo UpdateInfoResult { get; set; }
	}
}
