/*
 * Generic base for updaters that read entities of type TEntity from a DatabaseContext in batches,
 * keeping a batch size (200 by default) and a list of the entities collected in the current run.
 * Two events connect subscribers to a run: BeginQuery lets them replace the query before it
 * executes, and PartialUpdated hands them each batch as it is read. Derived classes call
 * RaiseBeginUpdate once they have built a query, then RaisePartialUpdated for every batch.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PeltaFen.Updater.Db;
using PeltaFen.OnlineConsultant.Db.Model;
using PeltaFen.Updater;

namespace PeltaFen.OnlineConsultant.Data.Updaters
{
    internal abstract class DbEntitiesBatchUpdater<TEntity> : DbEntitiesUpdater<DatabaseContext> 
    {
        #region Ctor
        public DbEntitiesBatchUpdater(IDbContextFactory<DatabaseContext> factory) : 
            base(factory)
        {
            // Created empty here and refilled by derived classes on each update, so it holds only
            // the last run's entities.
            UpdatedData = new List<TEntity>();
            BatchSize = 200;
        } 
        #endregion

        #region Privates
        private PartialUpdatedEventHandler<TEntity> m_partialUpdated;

        private BeginQueryEventHandler<TEntity> m_beginQuery;

        private Int32 m_batchSize;
        private List<TEntity> m_updatedData;
        #endregion

        #region Public members
        public Int32 BatchSize
        {
            get { return m_batchSize; }
            set { m_batchSize = value; }
        }

        public List<TEntity> UpdatedData
        {
            get { return m_updatedData; }
            protected set { m_updatedData = value; }
        } 
        #endregion

        #region Public events
        public event PartialUpdatedEventHandler<TEntity> PartialUpdated
        {
            // Each accessor reads the current delegate, builds the combined or reduced one, and
            // retries if another thread changed the field in between, so subscriptions made at the
            // same time are not lost.
            add { PartialUpdatedEventHandler<TEntity> dele; do { dele = m_partialUpdated; } while (System.Threading.Interlocked.CompareExchange<PartialUpdatedEventHandler<TEntity>>(ref m_partialUpdated, (PartialUpdatedEventHandler<TEntity>)System.Delegate.Combine(dele, value), dele) != dele); }
            remove { PartialUpdatedEventHandler<TEntity> dele; do { dele = m_partialUpdated; } while (System.Threading.Interlocked.CompareExchange<PartialUpdatedEventHandler<TEntity>>(ref m_partialUpdated, (PartialUpdatedEventHandler<TEntity>)System.Delegate.Remove(dele, value), dele) != dele); }
        }

        protected void RaisePartialUpdated(IEnumerable<TEntity> collection)
        {
            // With no subscribers the batch is simply not reported.
            if (m_partialUpdated != null)
            {
                m_partialUpdated(this, new EntitiesEventArgs<TEntity>(collection));
            }
        }

        public event BeginQueryEventHandler<TEntity> BeginQuery
        {
            add { BeginQueryEventHandler<TEntity> dele; do { dele = m_beginQuery; } while (System.Threading.Interlocked.CompareExchange<BeginQueryEventHandler<TEntity>>(ref m_beginQuery, (BeginQueryEventHandler<TEntity>)System.Delegate.Combine(dele, value), dele) != dele); }
            remove { BeginQueryEventHandler<TEntity> dele; do { dele = m_beginQuery; } while (System.Threading.Interlocked.CompareExchange<BeginQueryEventHandler<TEntity>>(ref m_beginQuery, (BeginQueryEventHandler<TEntity>)System.Delegate.Remove(dele, value), dele) != dele); }
        }

        /// <summary>
        /// The query is passed by ref because a handler may set eventArgs.Query to a new query, for
        /// example an added filter, and that result goes back to the caller; with no handler the
        /// caller's query stays unchanged.
        /// </summary>
        protected void RaiseBeginUpdate(ref IQueryable<TEntity> query)
        {
            if (m_beginQuery != null)
            {
                OnlineConsultant.Events.QueryEventArgs<TEntity> eventArgs = new OnlineConsultant.Events.QueryEventArgs<TEntity>(query);
                m_beginQuery(this, eventArgs);
                query = eventArgs.Query;
            }
        }
        #endregion
    }
}
