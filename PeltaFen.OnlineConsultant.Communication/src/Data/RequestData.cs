using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет базовый запрос с результатом выполнения команды.
    /// </summary>
    [DataContract]
    public abstract class RequestData: CommonData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        CommandResultType _Result = CommandResultType.Unknown;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="RequestData"/>.
        /// </summary>
        public RequestData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="RequestData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public RequestData(String id): base(id) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="RequestData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Дата создания элемента.</param>
        public RequestData(String id, DateTime created): base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Результат выполнения запроса.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [DataMember]
        public CommandResultType Result {
            // Result starts as Unknown so a request not yet answered is distinct from any real
            // outcome.
            get => _Result;
            set {
                // Events fire only on an actual change of the result value.
                if (value == _Result) return;
                RaisePropertyChangingEvent(nameof(Result));
                _Result = value;
                RaisePropertyChangedEvent(nameof(Result));
            }
        }

        #endregion
    }
}
