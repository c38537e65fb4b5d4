/*
 * Decides whether a received or sent entity may enter a dialog's list: a message must carry text
 * (the typing indicator may still be empty).
 */
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant
{
    static class DataChecker
    {
        public static bool Check(EntityData entity)
        {
            var message = entity as MessageData;
            return message == null || message is ComposingMessageData || !string.IsNullOrEmpty(message.Text);
        }
    }
}
