/*
 * A notification channel driven by NotificationManager: it starts and stops showing or playing a
 * notification and reports a failure through NotificationFailed instead of throwing.
 */
namespace PeltaFen.Media.Notifications {
    using System;

    /// <summary>
    /// Represents a channel that shows a <see cref="Notification"/>.
    /// </summary>
    public interface INotificator {
        /// <summary>
        /// Occurs when the channel failed to show a notification.
        /// </summary>
        event EventHandler<NotificationExceptionEventArgs> NotificationFailed;

        void Start(Notification notification);

        void Stop(Notification notification);
    }
}
