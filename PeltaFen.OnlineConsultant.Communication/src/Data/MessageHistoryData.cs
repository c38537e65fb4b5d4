using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет историю сообщений от клиентов.
    /// Используется при отправке и получении команды 'system:messagehistory'.
    /// </summary>
    [DataContract]
    public class MessageHistoryData: BaseMessageHistoryData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        IEnumerable<EntityData> _History;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        Int32 _Total;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        Int32 _Start;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        Int32 _Count;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="MessageHistoryData"/>.
        /// </summary>
        public MessageHistoryData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="MessageHistoryData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public MessageHistoryData(String id): base(id, DateTime.Now) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="MessageHistoryData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public MessageHistoryData(String id, DateTime created): base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// История сообщений.
        /// </summary>
        [DataMember]
        public IEnumerable<EntityData> History {
            // History equality is by reference, so assigning a new sequence with the same items
            // still raises both events, while mutating the assigned collection raises none.
            get => _History;
            set {
                if (value == _History) return;
                RaisePropertyChangingEvent(nameof(History));
                _History = value;
                RaisePropertyChangedEvent(nameof(History));
            }
        }

        /// <summary>
        /// Общее количество сообщений в истории.
        /// </summary>
        [DataMember]
        public Int32 Total {
            // Total, Start and Count describe a page of the history; for example Total 120, Start
            // 40, Count 20 names messages 40 to 59, and no range check ties them together here.
            get => _Total;
            set {
                // No equality check here, so every assignment notifies even when the value is the
                // same.
                RaisePropertyChangingEvent(nameof(Total));
                _Total = value;
                RaisePropertyChangedEvent(nameof(Total));
            }
        }

        /// <summary>
        /// Индекс первого возвращаемого сообщения.
        /// </summary>
        [DataMember]
        public Int32 Start {
            get => _Start;
            set {
                RaisePropertyChangingEvent(nameof(Start));
                _Start = value;
                RaisePropertyChangedEvent(nameof(Start));
            }
        }

        /// <summary>
        /// Количество возвращаемых сообщений.
        /// </summary>
        [DataMember]
        public Int32 Count {
            get => _Count;
            set {
                RaisePropertyChangingEvent(nameof(Count));
                _Count = value;
                RaisePropertyChangedEvent(nameof(Count));
            }
        }

        #endregion
    }
}
