/*
 * Builds the communication VisitorInfo from the info columns of a database Visitor row, reversing
 * the flattening done in VisitorDataConverter.Convert. A null row gives null.
 */
using System;

namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
    // Inside the namespace, so that Data is the communication data and not PeltaFen.OnlineConsultant.Data.
    using Data = PeltaFen.OnlineConsultant.Communication.Data;

    static class VisitorInfoConverter
    {
        public static Data.VisitorInfo ConvertBack(Visitor data)
        {
            if (data == null) return null;
            // Status is stored as an int and cast back to VisitorStatusType. Presence holds whole
            // seconds, so a stored 90 becomes a TimeOfPresence of 1:30.
            return new Data.VisitorInfo()
            {
                Browser = data.Browser,
                DialogsCount = data.DialogsCount,
                IpAddress = data.IpAddress,
                Location = data.Location,
                Organization = data.Organization,
                PageName = data.PageName,
                Provider = data.Provider,
                ScanPagesCount = data.ScanPagesCount,
                PageUri = data.PageUri,
                Source = data.Source,
                Status = (PeltaFen.OnlineConsultant.Communication.VisitorStatusType)data.Status,
                TimeOfPresence = TimeSpan.FromSeconds(data.Presence),
                VisitsCount = data.VisitsCount,
            };
        }
    }
}
