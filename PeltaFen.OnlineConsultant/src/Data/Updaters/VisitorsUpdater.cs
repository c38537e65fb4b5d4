/*
 * Finds visitor contacts whose Updated stamp is later than the last finished pass and loads them
 * as one batch, with each pass using a new database context from the factory. DoCheck counts all
 * visitors and the changed ones inside a read-committed transaction, stores the count and the
 * earliest changed stamp in UpdateInfo, and reports whether an update is due. DoUpdate then runs
 * the same query again, replaces UpdatedData with the result, raises a partial-update notification
 * and moves LastUpdate forward. Both steps build the query through BuildQuery and pass it by ref
 * to RaiseBeginUpdate, so it may come back replaced before it runs.
 */
using PeltaFen.Updater;
using PeltaFen.Updater.Db;
using PeltaFen.OnlineConsultant.Db.Model;
using System;
using System.Linq;
using System.Data;
using PeltaFen.OnlineConsultant.Events;

namespace PeltaFen.OnlineConsultant.Data.Updaters
{
    /// <summary>
    /// Обновляет данные о посетителях сайтах клиента.
    /// </summary>
    internal sealed class VisitorsUpdater : DbEntitiesBatchUpdater<Visitor>
    {
        #region Конструкторы

        public VisitorsUpdater(IDbContextFactory<DatabaseContext> factory)
            : base(factory)
        {
        }

        #endregion

        private IQueryable<Visitor> BuildQuery(IQueryable<Visitor> entities)
        {
            // The identity Select only gives a query to add filters to.
            var query = entities.Select(visitor => visitor);

            // With no LastUpdate (the first pass) every visitor matches; after that only strictly
            // newer ones do, so with a mark of 10:00 a visitor updated at 10:00 is skipped and one
            // at 10:01 is read.
            if (LastUpdate.HasValue)
                query = query.Where(visitor => visitor.Updated > LastUpdate);

            return query;
        }

        /// <summary>
        /// Проверяет наличие обновлений данных о посетителях.
        /// </summary>
        protected override CheckCompletedEventArgs DoCheck()
        {
            long totalCount;
            long count;
            DateTime? updated;

            using (var context = DbContextFactory.CreateDbContext())
            using (context.Database.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                totalCount = context.Contacts.OfType<Visitor>().Count();
                count = 0;
                updated = null;

                if (totalCount > 0)
                {
                    var query = BuildQuery(context.Contacts.OfType<Visitor>());
                    RaiseBeginUpdate(ref query);
                    count = query.Count();

                    if (count > 0)
                    {
                        // Min gives the earliest changed stamp among the visitors that matched.
                        updated = query.Select(item => item.Updated).Min();
                    }
                }

                UpdateInfo = new UpdateEntitiesInfo(updated, count);
                // This is true when there are no visitors at all or when some changed: total 0
                // gives true, total 5 with 0 changed gives false.
                return new CheckCompletedEventArgs(totalCount <= 0 || count > 0);
            }
        }

        /// <summary>
        /// Выполняет обновление данных о посетителях.
        /// </summary>
        protected override CompletedEventArgs DoUpdate()
        {
            using (var context = DbContextFactory.CreateDbContext())
            {
                var updateStarted = DateTime.Now;
                var query = BuildQuery(context.Contacts.OfType<Visitor>());
                RaiseBeginUpdate(ref query);
                UpdatedData.Clear();
                // ToArray runs the query once, so UpdatedData and the notification get the same
                // array.
                var updatedVisitors = query.ToArray();
                UpdatedData.AddRange(updatedVisitors);
                RaisePartialUpdated(updatedVisitors);
                // The mark is taken before the read, so a visitor changed while this pass runs
                // has Updated later than the new mark and is picked up next time.
                LastUpdate = updateStarted;
            }

            return new CompletedEventArgs();
        }
    }
}
