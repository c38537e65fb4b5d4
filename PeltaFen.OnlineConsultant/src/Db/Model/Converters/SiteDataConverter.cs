/*
 * Copies the Id, Name, Address and VisitorsCount site fields between the database Site entity and
 * the communication SiteData object, in both directions. A null input gives null, so callers can
 * pass optional values straight through.
 */
namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
    public static class SiteDataConverter
    {
        public static Communication.Data.SiteData ConvertBack(Site data)
        {
            if (data == null) return null;
            return new Communication.Data.SiteData()
            {
                Id = data.Id,
                Name = data.Name,
                Address = data.Address,
                VisitorsCount = data.VisitorsCount
            };
        }
        public static Site Convert(Communication.Data.SiteData data)
        {
            if (data == null) return null;
            var result = new Site()
            {
                Id = data.Id,
                Name = data.Name,
                Address = data.Address,
                VisitorsCount = data.VisitorsCount
            };
            return result;
        }
    }
}
