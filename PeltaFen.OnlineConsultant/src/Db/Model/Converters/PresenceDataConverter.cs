/*
 * Turns a stored Presence back into PresenceData: Tag is its Id; Created, Direction, DialogId,
 * the contact and the presence State follow.
 */
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
    static class PresenceDataConverter
    {
        public static PresenceData ConvertBack(Presence data)
        {
            if (data == null) return null;
            return new PresenceData(data.Tag, data.Created)
            {
                Direction = (DirectionType)data.Direction,
                DialogId = data.DialogId,
                Contact = ContactConverter.ConvertBack(data.Contact),
                State = (ContactPresenceType)data.State
            };
        }
    }
}
