/*
 * Turns an Event string read from incoming data into an empty entity of the matching type with the
 * given id, using the same tags the notification constructors stamp.
 */
using PeltaFen.OnlineConsultant.Communication.Data;
using System;

namespace PeltaFen.OnlineConsultant.Communication
{
    class DataFactory
    {
        public EntityData Create(String event_value, String id)
        {
            if (event_value == "begin_dialog")
                return new BeginDialogNotificationData(id);
            if (event_value == "end_dialog")
                return new EndDialogNotificationData(id);
            if (event_value == "redirect")
                return new RedirectDialogNotificationData(id);
            if (event_value == "cancel_redirect")
                return new CancelRedirectDialogNotificationData(id);
            if (event_value == "block")
                return new BlockContactNotificationData(id);
            if (event_value == "blocked")
                return new ContactBlockedNotificationData(id);
            if (event_value == "view")
                return new ViewChangedNotificationData(id);
            if (event_value == "composing")
                return new ComposingNotificationData(id);
            
            // Matching is exact and case-sensitive, so any other string, including null, ends here
            // with InvalidOperationException.
            throw new InvalidOperationException();
        }
    }
}
