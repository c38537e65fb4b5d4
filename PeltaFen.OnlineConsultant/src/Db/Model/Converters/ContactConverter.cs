/*
 * Turns a stored Contact into the ContactData (Id and Name) that a dialog item refers to.
 */
namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
    static class ContactConverter
    {
        public static Communication.Data.ContactData ConvertBack(Contact data)
        {
            if (data == null) return null;
            return new Communication.Data.ContactData(data.Id) { Name = data.Name };
        }
    }
}
