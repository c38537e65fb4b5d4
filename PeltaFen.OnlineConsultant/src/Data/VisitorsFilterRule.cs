/*
 * Holds a report's visitor filter settings: a description, a pages viewed count, time on site, a
 * first-visit flag and visitor statuses.
 */
namespace PeltaFen.OnlineConsultant.Data
{
  using System;
  using System.Collections.Generic;

  using VisitorStatusType = PeltaFen.OnlineConsultant.Communication.VisitorStatusType;

  internal class VisitorsFilterRule
  {
    public VisitorsFilterRule()
    {
      Description = string.Empty;
      ScanPagesCount = 0;
      Presence = TimeSpan.Zero;
      FirstVisit = null;
      VisitorStatuses = null;
    }


    public string Description { get; set; }

    public int ScanPagesCount { get; set; }

    public TimeSpan Presence { get; set; }

    /// <summary>
    /// Nullable, so it has a third unset state beside true and false, and the constructor starts it
    /// unset.
    /// </summary>
    public bool? FirstVisit { get; set; }

    public IEnumerable<VisitorStatusType> VisitorStatuses { get; set; }
  }
}
