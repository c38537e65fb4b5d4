using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет задачу на подписку к статусу собеседника.
    /// Используется при отправке и получении команды 'presence:subscribe'.
    /// </summary>
    [DataContract]
    public class PresenceSubscriptionData: EntityData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        PresenceSubscriptionResultType _Result = PresenceSubscriptionResultType.Unknown;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        PresenceSubscriptionActionType _Action = PresenceSubscriptionActionType.Subscribe;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="PresenceSubscriptionData"/>.
        /// </summary>
        public PresenceSubscriptionData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="PresenceSubscriptionData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public PresenceSubscriptionData(String id) : base(id) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="PresenceSubscriptionData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public PresenceSubscriptionData(String id, DateTime created) : base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Статус выполнения подписки к статусу собеседника.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [DataMember]
        public PresenceSubscriptionResultType Result {
            // Result starts as Unknown until the server answers, while Action defaults to
            // Subscribe, so a new instance is a subscribe request.
            get => _Result;
            set {
                // Both enums are written to JSON by name, so member renames break the wire
                // contract.
                if (value == _Result) return;
                RaisePropertyChangingEvent(nameof(Result));
                _Result = value;
                RaisePropertyChangedEvent(nameof(Result));
            }
        }

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public PresenceSubscriptionActionType Action {
            // Assigning Subscribe to a fresh instance raises nothing because it already holds that
            // default.
            get => _Action;
            set {
                if (value == _Action) return;
                RaisePropertyChangingEvent(nameof(Action));
                _Action = value;
                RaisePropertyChangedEvent(nameof(Action));
            }
        }

        #endregion
    }
}
