/*
 * Holds a report's site filter settings: a description and a sequence of site identifiers, null
 * until assigned.
 */
namespace PeltaFen.OnlineConsultant.Data
{
  using System.Collections.Generic;

  internal class SitesFilterRule
  {
    public SitesFilterRule()
    {
      Description = string.Empty;
      SiteIds = null;
    }


    public string Description { get; set; }

    public IEnumerable<string> SiteIds { get; set; }
  }
}
