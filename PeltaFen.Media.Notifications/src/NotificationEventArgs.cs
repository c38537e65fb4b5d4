/*
 * Event data naming a notification by its id.
 */
namespace PeltaFen.Media.Notifications {
    using System;

    /// <summary>
    /// Provides the id of the <see cref="Notification"/> for an event.
    /// </summary>
    public class NotificationEventArgs : EventArgs {
        public NotificationEventArgs(int id) {
            Id = id;
        }

        public int Id { get; private set; }
    }
}
