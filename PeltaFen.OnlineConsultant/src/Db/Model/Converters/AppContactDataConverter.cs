/*
 * Turns a stored Contact back into the program's contact (Data.ContactData) with its Id, its Name
 * and the names of its groups; ContactsManager.LoadFrom reads the operator's contacts this way.
 */
using System.Linq;

namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
    static class AppContactDataConverter
    {
        public static PeltaFen.OnlineConsultant.Data.ContactData ConvertBack(Contact data)
        {
            if (data == null) return null;
            return new PeltaFen.OnlineConsultant.Data.ContactData(data.Id)
            {
                Name = data.Name,
                Groups = data.Groups.Select(g => g.Name).ToList()
            };
        }
    }
}
