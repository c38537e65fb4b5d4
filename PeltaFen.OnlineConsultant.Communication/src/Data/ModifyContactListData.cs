using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет задачу на изменение списка контактов(например позиции в очереди).
    /// Используется при отправке и получении команды 'presence:update'.
    /// </summary>
    [DataContract]
    public class ModifyContactListData: ContactListData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        ContactListActionType _Action;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="ModifyContactListData"/>.
        /// </summary>
        public ModifyContactListData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="ModifyContactListData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public ModifyContactListData(String id): base(id, DateTime.Now) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="ModifyContactListData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public ModifyContactListData(String id, DateTime created): base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Тип действия над списком контактов(добавление, удаление, запрос очереди).
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [DataMember]
        public ContactListActionType Action {
            // Action is serialized to JSON by name, so renaming an enum member changes the wire
            // format.
            get => _Action;
            set {
                // The early return suppresses both events when the same action is assigned again.
                if (value == _Action) return;
                RaisePropertyChangingEvent(nameof(Action));
                _Action = value;
                RaisePropertyChangedEvent(nameof(Action));
            }
        }

        #endregion
    }
}
