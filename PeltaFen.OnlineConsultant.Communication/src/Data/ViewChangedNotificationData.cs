using System;
using System.Runtime.Serialization;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет уведомление об изменении страницы посетителя.
    /// Используется при отправке и получении команды 'system:notify'.
    /// </summary>
    [DataContract]
    public class ViewChangedNotificationData: NotificationData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _Page;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _Source;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="ViewChangedNotificationData"/>.
        /// </summary>
        public ViewChangedNotificationData() {
            // Every constructor sets Event to "view" so receivers recognize a page change; keep
            // the three constructors in step.
            Event = "view";
        }

        /// <summary>
        /// Создает новый экземпляр <see cref="ViewChangedNotificationData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public ViewChangedNotificationData(String id): base(id) {
            Event = "view";
        }

        /// <summary>
        /// Создает новый экземпляр <see cref="ViewChangedNotificationData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public ViewChangedNotificationData(String id, DateTime created): base(id, created) {
            Event = "view";
        }

        #endregion
        #region Свойства

        /// <summary>
        /// Адрес страницы открытый посетителем.
        /// </summary>
        [DataMember]
        public String Page {
            // Page and Source may be null when the visitor's page or referrer is not known.
            get => _Page;
            set {
                if (value == _Page) return;
                RaisePropertyChangingEvent(nameof(Page));
                _Page = value;
                RaisePropertyChangedEvent(nameof(Page));
            }
        }

        /// <summary>
        /// Адрес страницы из которой открыта страница посетителем.
        /// </summary>
        [DataMember]
        public String Source {
            get => _Source;
            set {
                if (value == _Source) return;
                RaisePropertyChangingEvent(nameof(Source));
                _Source = value;
                RaisePropertyChangedEvent(nameof(Source));
            }
        }

        #endregion
    }
}
