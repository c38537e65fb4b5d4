/*
 * Turns a stored Message back into the MessageData it was saved from (SqlCeDbHelper.Insert): Tag
 * is the message's Id; Created, Direction, DialogId, the contact, Subject and Text follow.
 */
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
    static class MessageDataConverter
    {
        public static MessageData ConvertBack(Message data)
        {
            if (data == null) return null;
            return new MessageData(data.Tag, data.Created)
            {
                Direction = (DirectionType)data.Direction,
                DialogId = data.DialogId,
                Contact = ContactConverter.ConvertBack(data.Contact),
                Subject = data.Subject,
                Text = data.Text
            };
        }
    }
}
