/*
 * Narrows a client-side collection of visitor data by site, time on site, pages viewed and a
 * search prefix. Each criterion adds one more Where over SourceCollection, so an item must meet
 * every active condition. Null SiteIds, zero time and an empty search string are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Communication;

namespace PeltaFen.OnlineConsultant.Filters
{
    /// <summary>
    /// Фильтр по коллекции VisitorData
    /// Фильтр по сайтам сделан для того что бы можно было переключать сайты на клиенте без
    /// перезагрузки списка посетителей
    /// </summary>
    public class VisitorsCollectionFilter : CollectionFilter<Communication.Data.VisitorData>
    {
        public VisitorsCollectionFilter()
        {
            // Null SiteIds lets every site through, while an empty list would hide all visitors.
            SiteIds = null;
            MinTimeOfPresence = TimeSpan.Zero;
            MinScanPagesCount = 0;
        }

        public IEnumerable<string> SiteIds { get; set; }
        public TimeSpan MinTimeOfPresence { get; set; }
        public Int32 MinScanPagesCount { get; set; }
        public string FindingString { get; set; }

        protected override IEnumerable<VisitorData> BuildResult()
        {
            // The Where calls are deferred, and their lambdas read this filter's properties when
            // the result is enumerated, not when it is built.
            var qresult = this.SourceCollection;
            if (this.SiteIds != null) qresult = qresult.Where(item => this.SiteIds.Contains(item.SiteId));
            if (this.MinTimeOfPresence != TimeSpan.Zero) qresult = qresult.Where(item => item.Info.TimeOfPresence >= this.MinTimeOfPresence);
            if (this.MinScanPagesCount >= 0) qresult = qresult.Where(item => item.Info.ScanPagesCount >= this.MinScanPagesCount);
            // An item matches when any of these fields starts with the search text. The
            // one-argument StartsWith is case-sensitive, so "chr" does not match "Chrome".
            if (!String.IsNullOrEmpty(this.FindingString)) qresult = qresult.Where(item =>
                item.Name.StartsWith(this.FindingString) ||
                item.Info.Browser.StartsWith(this.FindingString) ||
                item.Info.IpAddress.StartsWith(this.FindingString) ||
                item.Info.Location.StartsWith(this.FindingString) ||
                item.Info.Organization.StartsWith(this.FindingString) ||
                item.Info.PageName.StartsWith(this.FindingString) ||
                item.Info.Provider.StartsWith(this.FindingString) ||
                item.Info.Source.StartsWith(this.FindingString));
            return qresult;
        }
    }
}
