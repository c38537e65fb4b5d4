using System;
using System.Runtime.Serialization;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет историю сообщений от клиентов.
    /// Используется при отправке и получении команды 'system:messageinfo'.
    /// </summary>
    [DataContract]
    public class MessageHistoryInfoData: BaseMessageHistoryData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        Int32 _Count;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="MessageHistoryInfoData"/>.
        /// </summary>
        public MessageHistoryInfoData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="MessageHistoryInfoData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public MessageHistoryInfoData(String id): base(id, DateTime.Now) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="MessageHistoryInfoData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public MessageHistoryInfoData(String id, DateTime created): base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Количество сообщений.
        /// </summary>
        [DataMember]
        public Int32 Count {
            // This setter raises both events even when the value is unchanged, unlike most setters
            // in these contracts, which return early on equality.
            get => _Count;
            set {
                // Changing is raised before the field is written so handlers can still read the
                // old count.
                RaisePropertyChangingEvent(nameof(Count));
                _Count = value;
                RaisePropertyChangedEvent(nameof(Count));
            }
        }

        #endregion
    }
}
