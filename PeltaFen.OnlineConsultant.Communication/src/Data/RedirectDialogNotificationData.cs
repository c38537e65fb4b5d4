using System;
using System.Runtime.Serialization;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет уведомление о перенаправлении активного диалога с другим оператором.
    /// Используется при отправке и получении команды 'messagem:notify'.
    /// </summary>
    [DataContract]
    public class RedirectDialogNotificationData : ContactNotificationData {
        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="RedirectDialogNotificationData"/>.
        /// </summary>
        public RedirectDialogNotificationData() {
            // Every constructor sets Event to "redirect"; receivers tell notification kinds apart
            // by this string, so all three must stay in step.
            Event = "redirect";
        }

        /// <summary>
        /// Создает новый экземпляр <see cref="RedirectDialogNotificationData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public RedirectDialogNotificationData(String id): base(id) {
            // Set after the base constructor runs, so this value wins over anything the base
            // assigns.
            Event = "redirect";
        }

        /// <summary>
        /// Создает новый экземпляр <see cref="RedirectDialogNotificationData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public RedirectDialogNotificationData(String id, DateTime created) : base(id, created) {
            Event = "redirect";
        }

        #endregion
    }
}
