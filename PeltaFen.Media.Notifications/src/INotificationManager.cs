/*
 * What a manager of notifications offers: starting a notification of a category, stopping one or
 * all of them and the list of the active ones. NotificationManager implements it.
 */
namespace PeltaFen.Media.Notifications {
    using System.Collections.Generic;

    /// <summary>
    /// Represents a manager of <see cref="Notification"/>.
    /// </summary>
    public interface INotificationManager {
        IEnumerable<Notification> Notifications { get; }

        int Notify(string category);

        void StopNotification(int id);

        void StopAllNotifications();
    }
}
