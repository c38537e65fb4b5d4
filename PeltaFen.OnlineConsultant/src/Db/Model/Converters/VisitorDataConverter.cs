/*
 * Maps a database Visitor row to and from the communication VisitorData. The database side is one
 * flat record, while the communication side splits it into identity fields and a nested Info
 * object. ConvertBack hands that nested part to VisitorInfoConverter, and Convert flattens Info
 * back into the row. Null input yields null.
 */
namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
    static class VisitorDataConverter
    {
        public static Communication.Data.VisitorData ConvertBack(Visitor data)
        {
            if (data == null) return null;
            return new Communication.Data.VisitorData(data.Id)
            {
                DialogId = data.DialogId,
                Name = data.Name,
                OperatorId = data.OperatorId,
                Info = VisitorInfoConverter.ConvertBack(data),
            };
        }

        public static Visitor Convert(Communication.Data.VisitorData data)
        {
            if (data == null) return null;
            var result = new Visitor()
            {
                Id = data.Id,
                Name = data.Name,
                DialogId = data.DialogId,
                OperatorId = data.OperatorId,
                SiteId = data.SiteId
            };
            // Without Info, the row gets only identity fields and every info column keeps its
            // default.
            if (data.Info != null)
            {
                var info = data.Info;
                result.Browser = info.Browser;
                result.DialogsCount = info.DialogsCount;
                result.IpAddress = info.IpAddress;
                result.Location = info.Location;
                result.Organization = info.Organization;
                result.PageName = info.PageName;
                result.PageUri = info.PageUri;
                result.Source = info.Source;
                result.VisitsCount = info.VisitsCount;
                result.Status = (int)info.Status;
                // Presence is stored as whole seconds, and the cast drops the fraction. For
                // example, 90.7 seconds is stored as 90 and reads back as 1:30.
                result.Presence = (long)(info.TimeOfPresence.TotalSeconds);
                result.Provider = info.Provider;
                result.ScanPagesCount = info.ScanPagesCount;
            }
            return result;
        }
    }
}
