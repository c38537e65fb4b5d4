using System;
using System.Runtime.Serialization;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    /// <summary>
    /// Информация об уведомлении "Контакт заблокирован"
    /// </summary>
    [DataContract]
    public class ContactBlockedNotificationData : NotificationData
    {
        /// <summary>
        /// Создает новый объект класса <see cref="ContactBlockedNotificationData"/>.
        /// </summary>
        public ContactBlockedNotificationData()
        {
            // Every constructor sets the event name to "blocked", so the notice type does not
            // depend on which constructor is used.
            Event = "blocked";
        }

        /// <summary>
        /// Создает новый объект класса <see cref="ContactBlockedNotificationData"/>.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        public ContactBlockedNotificationData(string id)
            : base(id)
        {
            Event = "blocked";
        }

        /// <summary>
        /// Создает новый объект класса <see cref="ContactBlockedNotificationData"/>.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        /// <param name="created">Дата создания данных.</param>
        public ContactBlockedNotificationData(string id, DateTime created)
            : base(id, created)
        {
            Event = "blocked";
        }
    }
}
