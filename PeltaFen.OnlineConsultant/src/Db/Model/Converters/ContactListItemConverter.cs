/*
 * Turns a contact of the contact list into the Contact entity that SqlCeDbHelper stores: its Id,
 * its Name and one Group entity per group name. The owner is set by the caller.
 */
using System.Linq;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
    static class ContactListItemConverter
    {
        public static Contact Convert(ContactListItemData data)
        {
            if (data == null) return null;
            var result = new Contact()
            {
                Id = data.Id,
                Name = data.Name
            };
            // Each distinct group name becomes one row of Groups bound to this contact.
            if (data.Groups != null)
            {
                foreach (var name in data.Groups.Distinct())
                {
                    result.Groups.Add(new Group { Name = name });
                }
            }
            return result;
        }
    }
}
