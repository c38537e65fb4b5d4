using System;
using System.Runtime.Serialization;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    /// <summary>
    /// Информация об уведомлении "Составление сообщения".
    /// </summary>
    [DataContract]
    public class ComposingNotificationData : NotificationData
    {
        private string _Text;

        /// <summary>
        /// Создает новый объект класса <see cref="ComposingNotificationData"/>.
        /// </summary>
        public ComposingNotificationData()
        {
            // Every constructor sets the event name to "composing", so each instance identifies
            // itself as a typing notice however it is created.
            Event = "composing";
        }

        /// <summary>
        /// Создает новый объект класса <see cref="ComposingNotificationData"/>.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        public ComposingNotificationData(string id)
            : base(id)
        {
            Event = "composing";
        }

        /// <summary>
        /// Создает новый объект класса <see cref="ComposingNotificationData"/>.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        /// <param name="created">Дата создания данных.</param>
        public ComposingNotificationData(string id, DateTime created)
            : base(id, created)
        {
            Event = "composing";
        }

        /// <summary>
        /// Компонуемый текст.
        /// </summary>
        [DataMember]
        public string Text
        {
            get { return _Text; }
            set
            {
                // Reassigning the same text raises no events.
                if (value == _Text)
                {
                    return;
                }
                RaisePropertyChangingEvent("Text");
                _Text = value;
                RaisePropertyChangedEvent("Text");
            }
        }
    }
}
