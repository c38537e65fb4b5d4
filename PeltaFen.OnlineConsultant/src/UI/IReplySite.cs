/*
 * Exposes a reply text, whether the reply has focus, and a way to focus it.
 */
namespace PeltaFen.OnlineConsultant.UI
{
    internal interface IReplySite
    {
        string ReplyMessage { get; set; }

        bool IsReplyFocused { get; }

        void FocusToReply();
    }
}
