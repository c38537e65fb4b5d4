/*
 * SitesUpdater and VisitorsUpdater, which feed the sites and visitors lists: a check finds the
 * rows saved since the last update, the update hands them on in batches through PartialUpdated;
 * the sites list (SitesViewModel) shows a refresh until the update ends; the visitors list
 * (VisitorsViewModel) gets them narrowed by its filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data.Updaters;
using PeltaFen.OnlineConsultant.Db;
using PeltaFen.OnlineConsultant.Db.Model;
using PeltaFen.OnlineConsultant.Filters;
using PeltaFen.OnlineConsultant.UI.ViewModels;
using PeltaFen.Updater;
using Xunit;

namespace Database.Tests
{
    public class UpdatersTests : DatabaseTest
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so CreateDatabase runs before
        /// each test and rows saved by one test are set up afresh for the next.
        /// </summary>
        public UpdatersTests()
        {
            CreateDatabase();
        }

        /// <summary>
        /// Runs one check and, only when it reports an update available, one update, returning
        /// whether the update ran. Both handlers are attached before Check and Update are called,
        /// so a completion raised on another thread before the wait begins still sets its event.
        /// Each wait fails the test after 30 seconds. Every call adds new handlers, so handlers
        /// from earlier calls stay attached and only set their own, already-finished events.
        /// </summary>
        private static bool CheckAndUpdate(Updater updater)
        {
            var checkedEvent = new ManualResetEventSlim();
            var updatedEvent = new ManualResetEventSlim();
            CheckCompletedEventArgs check = null;
            updater.CheckCompleted += (s, e) => { check = e; checkedEvent.Set(); };
            updater.UpdateCompleted += (s, e) => updatedEvent.Set();
            updater.Check();
            Assert.True(checkedEvent.Wait(TimeSpan.FromSeconds(30)));
            // A check that failed would carry its exception here rather than throwing from Check.
            Assert.Null(check.Exception);
            if (!check.UpdateAvailable)
                return false;
            updater.Update();
            Assert.True(updatedEvent.Wait(TimeSpan.FromSeconds(30)));
            return true;
        }

        [DbFact]
        public void SitesComeInBatchesAndOnlyChangedOnesLater()
        {
            new DataProvider().Save(Enumerable.Range(1, 5).Select(i => new SiteData { Id = "site" + i, Name = "Site " + i }).ToArray());
            var batches = new List<string[]>();
            // With BatchSize 2, the five saved sites arrive as batches of 2, 2 and 1, each raising
            // PartialUpdated once.
            using (var updater = new SitesUpdater(new DbContextFactory()) { BatchSize = 2 })
            {
                updater.PartialUpdated += (s, e) => batches.Add(e.Entities.Select(site => site.Id).ToArray());

                Assert.True(CheckAndUpdate(updater));
                Assert.Equal(new[] { 2, 2, 1 }, batches.Select(b => b.Length));
                Assert.Equal(5, batches.SelectMany(b => b).Distinct().Count());
                // UpdatedData holds every row of the finished update, across all batches.
                Assert.Equal(5, updater.UpdatedData.Count);

                // Nothing was saved since the last update, so the check finds no rows and no
                // update runs.
                Assert.False(CheckAndUpdate(updater));

                // The pause separates the next save in time from the last update.
                Thread.Sleep(20);
                batches.Clear();
                // Only site3 is saved again, so the next update must carry it alone, and
                // UpdatedData then holds only that update's rows.
                new DataProvider().Save(new[] { new SiteData { Id = "site3", Name = "Site 3 renamed" } });
                Assert.True(CheckAndUpdate(updater));
                Assert.Equal(new[] { "site3" }, batches.Single());
                Assert.Equal("site3", updater.UpdatedData.Single().Id);
            }
        }

        [DbFact]
        public void SitesListShowsTheRefreshUntilTheUpdateEnds()
        {
            new DataProvider().Save(new[] { new SiteData { Id = "site1" } });
            var previous = SynchronizationContext.Current;
            // The view model is built under a plain SynchronizationContext, whose Post queues work
            // to the thread pool, so it needs no UI thread. The previous context is put back at
            // once so later code on this thread is unaffected.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var viewModel = new SitesViewModel();
            SynchronizationContext.SetSynchronizationContext(previous);
            viewModel.Update();

            // Updating is already true when Update returns, before the background update finishes;
            // SpinUntil then polls for up to 30 seconds.
            Assert.True(viewModel.Updating);
            Assert.True(SpinWait.SpinUntil(() => !viewModel.Updating, TimeSpan.FromSeconds(30)));
            Assert.Equal("site1", viewModel.Sites.Single().Id);
        }

        [DbFact]
        public void VisitorsListIsNarrowedByTheFilter()
        {
            new DataProvider().Save(new[] { new SiteData { Id = "site1" } });
            new DataProvider().Save(new[]
            {
                new VisitorData("visitor1") { SiteId = "site1", Info = new VisitorInfo { ScanPagesCount = 1 } },
                new VisitorData("visitor2") { SiteId = "site1", Info = new VisitorInfo { ScanPagesCount = 5 } }
            });
            // The list and its filter as AppManager joins them; the filter page sets a rule.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var viewModel = new VisitorsViewModel { DataFilter = new VisitorsQueryFilter() };
            SynchronizationContext.SetSynchronizationContext(previous);
            // The rule is set after the view model is built and before Update. visitor1 has 1
            // scanned page and visitor2 has 5, so only visitor2 passes a minimum of 3.
            viewModel.DataFilter.MinScanPagesCount = 3;
            viewModel.Update();

            // The wait also needs CanUpdate to be true again, so the assertion below sees the
            // finished list rather than a batch in progress.
            Assert.True(SpinWait.SpinUntil(() => viewModel.Visitors.Count > 0 && viewModel.CanUpdate(), TimeSpan.FromSeconds(30)));
            Assert.Equal("visitor2", viewModel.Visitors.Single().Id);
        }
    }
}
