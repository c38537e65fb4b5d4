using System;
using System.Runtime.Serialization;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет данные для установки или просмотра состояния игнорирования диалогов с клиентами.
    /// Используется при отправке и получении команды 'system:ignore'.
    /// </summary>
    [DataContract]
    public class IgnoreDialogData: SystemRequestData {
        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="IgnoreDialogData"/>.
        /// </summary>
        public IgnoreDialogData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="IgnoreDialogData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public IgnoreDialogData(String id): base(id) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="IgnoreDialogData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public IgnoreDialogData(String id, DateTime created): base(id, created) { }

        #endregion
    }
}
