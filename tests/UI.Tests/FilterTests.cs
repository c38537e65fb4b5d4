/*
 * The filters behind two screens of the main window: the quick phrases offered while the operator
 * types a reply (StringStartWithFilter, built as MainWindow builds it), and the visitors list
 * narrowed by the visitors filter page (VisitorsQueryFilter, whose result VisitorsViewModel reads).
 */
using System.Linq;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Db.Model;
using PeltaFen.OnlineConsultant.Filters;
using Xunit;

namespace UI.Tests
{
    public class FilterTests
    {
        static readonly string[] Phrases = { "Good afternoon", "Goodbye", "Ask us", "What should I call you?" };

        [Fact]
        public void QuickPhrasesStartingWithTheTypedTextAreOfferedWhateverTheCase()
        {
            var filter = new StringStartWithFilter("go") { CaseSensitive = false };
            Assert.Equal(new[] { "Good afternoon", "Goodbye" }, Phrases.Where(p => filter.Filter(p)));

            // Case counts unless turned off, and with no text nothing is offered.
            Assert.DoesNotContain(Phrases, p => new StringStartWithFilter("go").Filter(p));
            Assert.DoesNotContain(Phrases, p => new StringStartWithFilter(null) { CaseSensitive = false }.Filter(p));
        }

        [Fact]
        public void QuickPhrasesAlsoPassTheCombinedCondition()
        {
            var filter = new StringStartWithFilter("Good", item => ((string)item).EndsWith("bye"));
            Assert.Equal(new[] { "Goodbye" }, Phrases.Where(p => filter.Filter(p)));
        }

        static Visitor NewVisitor(string id, string siteId, VisitorStatusType status, string name)
        {
            return new Visitor
            {
                Id = id, Name = name, SiteId = siteId, Status = (int)status, VisitsCount = 1,
                Browser = "Firefox", IpAddress = "127.0.0.1", Location = "Kazan", Organization = "-",
                PageName = "Prices", Provider = "-", Source = "search"
            };
        }

        [Fact]
        public void VisitorsAreNarrowedBySiteStatusAndSearchText()
        {
            var visitors = new[]
            {
                NewVisitor("1", "site1", VisitorStatusType.View, "Anna"),
                NewVisitor("2", "site1", VisitorStatusType.Dialogue, "Boris"),
                NewVisitor("3", "site2", VisitorStatusType.View, "Anton")
            };
            var filter = new VisitorsQueryFilter { SourceQuery = visitors.AsQueryable() };
            Assert.Equal(3, filter.ResultQuery.Count());

            filter.SiteIds = new[] { "site1" };
            filter.VisitorStatuses = new[] { VisitorStatusType.View };
            // The page changes the conditions, then resets the filter; until then the result stays.
            Assert.Equal(3, filter.ResultQuery.Count());
            filter.ResetFilter();
            Assert.Equal(new[] { "1" }, filter.ResultQuery.Select(v => v.Id));

            filter.SiteIds = null;
            filter.VisitorStatuses = null;
            filter.FindingString = "An";
            filter.ResetFilter();
            Assert.Equal(new[] { "1", "3" }, filter.ResultQuery.Select(v => v.Id));
        }
    }
}
