/*
 * Narrows a base visitor query from the parent QueryFilter by adding one Where clause per active
 * criterion, so all criteria must hold together. Callers set the properties first, then
 * BuildResult composes the query, which stays deferred until enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Db.Model;

namespace PeltaFen.OnlineConsultant.Filters
{
    public class VisitorsQueryFilter : QueryFilter<Visitor>
    {
        public VisitorsQueryFilter()
        {
            // Null and zero defaults switch these criteria off in BuildResult, except the page
            // count, whose check still runs at 0 and drops only rows with a negative count.
            SiteIds = null;
            MinTimeOfPresence = TimeSpan.Zero;
            MinScanPagesCount = 0;
            FirstVisit = null;
            VisitorStatuses = null;
        }

        public IEnumerable<string> SiteIds { get; set; }

        public TimeSpan MinTimeOfPresence { get; set; }

        public int MinScanPagesCount { get; set; }

        public bool? FirstVisit { get; set; }

        public IEnumerable<VisitorStatusType> VisitorStatuses { get; set; }

        public string FindingString
        {
            get;
            set;
        }

        protected override IQueryable<Visitor> BuildResult()
        {
            IQueryable<Visitor> query = SourceQuery;

            if (SiteIds != null)
            {
                query = query.Where(item => SiteIds.Contains(item.SiteId));
            }

            if (MinTimeOfPresence != TimeSpan.Zero)
            {
                // Presence is compared in seconds: a two-minute span becomes 120.0, so a visitor
                // with Presence 119 is dropped.
                double min_secs = MinTimeOfPresence.TotalSeconds;
                query = query.Where(item => item.Presence >= min_secs);
            }

            // Any value of 0 or above filters; a negative value switches the check off.
            if (MinScanPagesCount >= 0)
                query = query.Where(item => item.ScanPagesCount >= MinScanPagesCount);

            if (FirstVisit.HasValue)
            {
                // True keeps visitors with exactly one visit; false keeps those with more than
                // one.
                if (FirstVisit.Value)
                    query = query.Where(item => item.VisitsCount == 1);
                else
                    query = query.Where(item => item.VisitsCount > 1);
            }

            if (VisitorStatuses != null)
            {
                // The enum values become ints so they can be compared with the integer Status
                // field.
                int[] statuses = VisitorStatuses.Cast<int>().ToArray();
                query = query.Where(item => statuses.Contains(item.Status));
            }

            if (!string.IsNullOrEmpty(FindingString))
            {
                // A visitor matches when any of these eight fields starts with the search text.
                query = query.Where(item => item.Name.StartsWith(FindingString) || item.Browser.StartsWith(FindingString) ||
                                            item.IpAddress.StartsWith(FindingString) || item.Location.StartsWith(FindingString) ||
                                            item.Organization.StartsWith(FindingString) || item.PageName.StartsWith(FindingString) ||
                                            item.Provider.StartsWith(FindingString) || item.Source.StartsWith(FindingString));
            }

            return query;
        }
    }
}
