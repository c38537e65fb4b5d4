using System;
using System.Runtime.Serialization;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет информацию с персональными данными используется при установки
    /// собеседника на сервере. Пересылается посетителем к серверу и/или оператором к
    /// монитору. Используется при отправке и получении команды 'system:personal'.
    /// </summary>
    [DataContract]
    public class PersonalData: CommandData {
        #region Переменные

        /// <summary>
        /// Перегруженный элемент.
        /// </summary>
        String _Nickname;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="PersonalData"/>.
        /// </summary>
        public PersonalData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="PersonalData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public PersonalData(String id) : base(id, DateTime.Now) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="PersonalData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public PersonalData(String id, DateTime created) : base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Псевдоним.
        /// </summary>
        [DataMember]
        public String Nickname {
            // Nickname travels inside the 'system:personal' command from the visitor to the server
            // or from the operator to the monitor.
            get => _Nickname;
            set {
                // String equality is by value, so reassigning the same nickname text raises no
                // events.
                if (value == _Nickname) return;
                RaisePropertyChangingEvent(nameof(Nickname));
                _Nickname = value;
                RaisePropertyChangedEvent(nameof(Nickname));
            }
        }

        #endregion
    }
}
