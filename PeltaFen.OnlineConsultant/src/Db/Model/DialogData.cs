using System;

namespace PeltaFen.OnlineConsultant.Db.Model
{
    /// <summary>
    /// Данные диалога
    /// </summary>
    public class DialogData
    {
        /// <summary>
        /// Уникальный идентификатор
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Произвольные данные
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Дата и время создания
        /// </summary>
        public DateTime Created { get; set; }

        #region Navigation Properties

        /// <summary>
        /// Идентификатор сессии ожидания сообщений
        /// </summary>
        public string DialogId { get; set; }

        /// <summary>
        /// Идентификатор контакта
        /// </summary>
        public string ContactId { get; set; }

        /// <summary>
        /// Контакт
        /// </summary>
        public virtual Contact Contact { get; set; }

        /// <summary>
        /// Сессия ожидания сообщений
        /// </summary>
        public virtual Dialog Dialog { get; set; }
        #endregion

        /// <summary>
        /// Идентификатор направления
        /// </summary>
        public int Direction { get; set; }

        /// <summary>
        /// Состояние (в случае отсутствия сессии, означает признак - сообщение отправлено или нет)
        /// </summary>
        public bool? Sent { get; set; }
    }
}
