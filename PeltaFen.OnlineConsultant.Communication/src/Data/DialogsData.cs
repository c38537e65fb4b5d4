using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет открытые и новые диалоги с клиентами.
    /// Используется при отправке и получении команды 'system:dialogs'.
    /// </summary>
    [DataContract]
    public class DialogsData: SystemRequestData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        IEnumerable<ClientData> _OpenDialogs;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        IEnumerable<ClientData> _NewDialogs;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="DialogsData"/>.
        /// </summary>
        public DialogsData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="DialogsData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public DialogsData(String id) : base(id) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="DialogsData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public DialogsData(String id, DateTime created): base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Список открытых диалогов.
        /// </summary>
        [DataMember]
        public IEnumerable<ClientData> OpenDialogs {
            // Either list may be null when the command carried none; consumers must check before
            // enumerating.
            get => _OpenDialogs;
            set {
                // Comparison is by reference, so a rebuilt list with the same dialogs still
                // notifies.
                if (value == _OpenDialogs) return;
                RaisePropertyChangingEvent(nameof(OpenDialogs));
                _OpenDialogs = value;
                RaisePropertyChangedEvent(nameof(OpenDialogs));
            }
        }

        /// <summary>
        /// Список новых диалогов.
        /// </summary>
        [DataMember]
        public IEnumerable<ClientData> NewDialogs {
            get => _NewDialogs;
            set {
                if (value == _NewDialogs) return;
                RaisePropertyChangingEvent(nameof(NewDialogs));
                _NewDialogs = value;
                RaisePropertyChangedEvent(nameof(NewDialogs));
            }
        }

        #endregion
    }
}
