using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет статус собеседника.
    /// Используется при отправке и получении команды 'presence'.
    /// </summary>
    [DataContract]
    public class PresenceData: EntityData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        ContactPresenceType _State = ContactPresenceType.Unknown;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="PresenceData"/>.
        /// </summary>
        public PresenceData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="PresenceData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public PresenceData(String id) : base(id) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="PresenceData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public PresenceData(String id, DateTime created) : base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Статус собеседника.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [DataMember]
        public ContactPresenceType State {
            // State starts as Unknown, not the enum default, so an instance that was never set is
            // told apart from a real presence.
            get => _State;
            set {
                // The early return keeps listeners from firing on repeated presence updates with
                // the same state.
                if (value == _State) return;
                RaisePropertyChangingEvent(nameof(State));
                _State = value;
                RaisePropertyChangedEvent(nameof(State));
            }
        }

        #endregion
    }
}
