/*
 * Updates client site data from the database. DoCheck counts the sites still pending, and DoUpdate
 * reads them and passes them on in batches. Both build the same query through BuildQuery and let
 * BeginQuery subscribers change it. LastUpdate ties the runs together: DoUpdate moves it forward
 * only after at least one batch, and later runs then select only sites whose Updated is later.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PeltaFen.OnlineConsultant.Db.Model;
using PeltaFen.Updater;
using PeltaFen.Updater.Db;

namespace PeltaFen.OnlineConsultant.Data.Updaters
{
    /// <summary>
    /// Обновление данных о сайтах клиентов
    /// </summary>
    internal class SitesUpdater : DbEntitiesBatchUpdater<Site>
    {
        public SitesUpdater(IDbContextFactory<DatabaseContext> factory) :
            base(factory)
        {
        }

        private IQueryable<Site> BuildQuery(IQueryable<Site> entities)
        {
            IQueryable<Site> sites = entities.Select(site => site);
            // With no LastUpdate every site is selected; otherwise only those with Updated
            // strictly after it.
            if (LastUpdate.HasValue)
                sites = sites.Where(site => site.Updated > LastUpdate);
            return sites;
        }

        protected override CheckCompletedEventArgs DoCheck()
        {
            using (DatabaseContext dbContext = DbContextFactory.CreateDbContext())
            {
                Int64 commonCount = dbContext.Sites.Count();
                Int64 count = 0;
                DateTime? updated = null;

                if (commonCount > 0)
                {
                    IQueryable<Site> query = BuildQuery(dbContext.Sites);

                    RaiseBeginUpdate(ref query);
                    
                    count = query.Count();

                    if (count > 0)
                    {
                        // The earliest Updated among pending sites; it stays null when nothing
                        // matches.
                        updated = query.Select(item => item.Updated).Min();
                    }
                }

                UpdateInfo = new UpdateEntitiesInfo(updated, count);
                // An update is reported as needed when the table is empty or matching sites exist:
                // 0 sites gives true, while 50 sites with none newer than LastUpdate gives false.
                return new CheckCompletedEventArgs(commonCount == 0 || count > 0);
            }
        }

        protected override CompletedEventArgs DoUpdate()
        {
            using (DatabaseContext dbContext = DbContextFactory.CreateDbContext())
            {
                IQueryable<Site> query = BuildQuery(dbContext.Sites);

                RaiseBeginUpdate(ref query);

                Int32 count = 0;
                IEnumerable<Site> batch;
                DateTime? last = null;

                // Cleared so UpdatedData holds only this run's sites.
                UpdatedData.Clear();
                DateTime started = DateTime.Now;
                
                PelsaVo.Shared.Linq.BatchQuery<Site> updateQuery =
                    new PelsaVo.Shared.Linq.BatchQuery<Site>(query.ToArray().AsQueryable());
                updateQuery.BatchSize = BatchSize;

                while ((count = updateQuery.GetNextBatch(out batch)) > 0)
                {
                    // The sync time is taken before the query is read, so later batches do not
                    // move it forward.
                    if (!last.HasValue)
                        last = started;

                    UpdatedData.AddRange(batch);
                    // ToArray gives handlers an array built from the batch.
                    RaisePartialUpdated(batch.ToArray());
                }

                // When no batch was returned, LastUpdate keeps its old value, so an empty run does
                // not move the sync point forward.
                if (last.HasValue)
                {
                    LastUpdate = last;
                }
            }
            return new CompletedEventArgs();
        }
    }
}
