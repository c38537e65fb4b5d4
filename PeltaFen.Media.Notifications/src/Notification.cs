/*
 * One notification tracked by NotificationManager: the id the manager gives it and the category
 * (a contact group or a connection state) by which the notificators pick what to show or play.
 */
namespace PeltaFen.Media.Notifications {
    /// <summary>
    /// Represents a notification of a category.
    /// </summary>
    public class Notification {
        public Notification(int id) {
            Id = id;
        }

        /// <summary>
        /// Gets the id given by the <see cref="NotificationManager"/>.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Gets or sets the category; it may be null.
        /// </summary>
        public string Category { get; set; }
    }
}
