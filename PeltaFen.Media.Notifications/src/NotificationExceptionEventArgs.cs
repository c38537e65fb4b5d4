/*
 * Event data for a failed notification: its id and the error.
 */
namespace PeltaFen.Media.Notifications {
    using System;

    /// <summary>
    /// Provides the id of the <see cref="Notification"/> and the error that stopped it.
    /// </summary>
    public class NotificationExceptionEventArgs : NotificationEventArgs {
        public NotificationExceptionEventArgs(int id, Exception error)
            : base(id) {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
