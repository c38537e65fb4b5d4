using System;
using System.Linq;
namespace PeltaFen.Updater.Db
{

	/// <summary>
	/// Provides functionality for updating data in a local database from a remote data source.
	/// </summary>
	public abstract class DbEntitiesUpdater<TDbContext> : Updater, IUpdater<UpdateEntitiesInfo>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DbEntitiesUpdater{TDbContext}"/> class.
		/// </summary>
		public DbEntitiesUpdater(IDbContextFactory<TDbContext> factory)
		{
			if (factory == null) {
				throw new ArgumentNullException();
			}
			DbContextFactory = factory;
		}

		/// <summary>
		/// Gets date of last update.
		/// </summary>
		public DateTime? LastUpdate {
			get {
				CheckDisposed();
				return _LastUpdate;
			}
			set {
				CheckDisposed();
				_LastUpdate = value;
			}
		}

		/// <summary>
		/// Gets factory for creation of the database context object.
		/// </summary>
		protected IDbContextFactory<TDbContext> DbContextFactory { get; set; }

		#region Interface

		/// <summary>
		/// Gets information about the results of update.
		/// </summary>
		public UpdateEntitiesInfo UpdateInfo {
			get {
				CheckDisposed();
				return _UpdateInfo;
			} 
			protected set {
				_UpdateInfo = value;
			}
		} 

		#endregion

		/// <summary>
		/// Releases all resources used by this <see cref="DbEntitiesUpdater{TDbContext}"/>.
		/// </summary>
		/// <param name="disposing">
		/// If set to <c>true</c>  called from the <see cref="IDisposable.Dispose"/> method, 
		/// <c>false</c> - called from the finalizer .
		/// </param>
		protected override void Dispose(Boolean disposing)
		{
			if (IsDisposed) {
				return;
			}
			Disposing = true;
			if (disposing) {
				_UpdateInfo = null;
				_LastUpdate = null;
				DbContextFactory = null;
			}
			base.Dispose(disposing);
		}

		private DateTime? _LastUpdate;

		private UpdateEntitiesInfo _UpdateInfo;
	}

	/// <summary>
	/// Contains information on the results of updating the local database.
	/// </summary>
	public class UpdateEntitiesInfo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateEntitiesInfo"/> class.
		/// </summary>
		protected internal UpdateEntitiesInfo()
		{
			Updated = DateTime.MinValue;
			EntitiesCount = 0;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateEntitiesInfo"/> class.
		/// </summary>
		/// <param name="updated">Update time.</param>
		/// <param name="entitiesCount">Total number of entities.</param>
		public UpdateEntitiesInfo(DateTime? updated, Int64 entitiesCount)
		{
			Updated = updated;
			EntitiesCount = entitiesCount;
		}

		/// <summary>
		/// Gets the time updates.
		/// </summary>
		public DateTime? Updated { get; protected internal set; }

		/// <summary>
		/// Gets the total number of entities.
		/// </summary>
		public Int64 EntitiesCount { get; protected internal set; }
	}
}
