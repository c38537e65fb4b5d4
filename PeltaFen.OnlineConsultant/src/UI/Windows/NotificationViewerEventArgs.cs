/*
 * Names the notification window that NotificationsViewerWindow has added to its stack or removed.
 */
using System;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    public class NotificationViewerEventArgs : EventArgs
    {
        public NotificationViewerEventArgs(NotificationWindow window)
        {
            Window = window;
        }

        public NotificationWindow Window { get; private set; }
    }
}
