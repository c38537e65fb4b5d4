using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет задачу на перенаправления активного диалога с другим оператором.
    /// Используется при отправке и получении команды 'message:redirect'.
    /// </summary>
    [DataContract]
    public class RedirectDialogData: RequestData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        ClientData _Client;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _Comment;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="RedirectDialogData"/>.
        /// </summary>
        public RedirectDialogData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="RedirectDialogData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public RedirectDialogData(String id): base(id, DateTime.Now) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="RedirectDialogData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public RedirectDialogData(String id, DateTime created): base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Получатель запроса.
        /// </summary>
        [DataMember]
        public ClientData Client {
            // Client is compared by reference, so replacing it with an equal but distinct
            // ClientData still raises both events.
            get => _Client;
            set {
                if (value == _Client) return;
                RaisePropertyChangingEvent(nameof(Client));
                _Client = value;
                RaisePropertyChangedEvent(nameof(Client));
            }
        }

        /// <summary>
        /// Комментарии к запросу.
        /// </summary>
        [DataMember]
        public String Comment {
            // The comment may be null when the redirect carries no note.
            get => _Comment;
            set {
                if (value == _Comment) return;
                RaisePropertyChangingEvent(nameof(Comment));
                _Comment = value;
                RaisePropertyChangedEvent(nameof(Comment));
            }
        }

        #endregion
    }
}
