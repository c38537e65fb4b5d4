/*
 * Turns a stored RedirectDialog back into RedirectDialogData: Tag is its Id; Created, Direction,
 * DialogId, the contact it was redirected to (ClientId), Comment and Result follow.
 */
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
    static class RedirectDialogDataConverter
    {
        public static RedirectDialogData ConvertBack(RedirectDialog data)
        {
            if (data == null) return null;
            return new RedirectDialogData(data.Tag, data.Created)
            {
                Direction = (DirectionType)data.Direction,
                DialogId = data.DialogId,
                Contact = ContactConverter.ConvertBack(data.Client),
                Comment = data.Comment,
                Result = (CommandResultType)data.Result
            };
        }
    }
}
