/*
 * Dialog record tied to one contact through ContactId and Contact. It has a header with optional
 * start and end times, a subject and an unread-message counter. It also carries client, visit and
 * browser details with the same names and types as on Visitor. DialogItems holds its entries as
 * DialogData, the base type that Message and RedirectDialog extend, so one collection carries both
 * messages and redirects. Begin and End are nullable, so a dialog can exist with no start time, or
 * with a start time and no end time.
 */
using System;
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant.Db.Model
{
    /// <summary>
    /// Диалог
    /// </summary>
    public class Dialog
    {
        #region ctor
        /// <summary>
        /// Инициализирует экземпляр объекта
        /// </summary>
        public Dialog()
        {
            // DialogItems starts as an empty set, so entries can be added to a fresh dialog
            // without a null check. Because DialogData does not override equality, the set ignores
            // a second add of the same object but keeps two distinct objects with equal values.
            DialogItems = new HashSet<DialogData>();
        }
        #endregion

        /// <summary>
        /// Идентификатор
        /// </summary>
        public string Id { get; set; }
        
        #region Header
        /// <summary>
        /// Дата и время начала
        /// </summary>
        public DateTime? Begin { get; set; }

        /// <summary>
        /// Дата и время окончания
        /// </summary>
        public DateTime? End { get; set; }

        /// <summary>
        /// Тема
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Кол-во непросмотренных сообщений
        /// </summary>
        public int UnreadedMessages { get; set; }
        #endregion

        #region Client
        /// <summary>
        /// IP адрес
        /// </summary>
        public string IpAddress { get; set; }

        /// <summary>
        /// Страна/Город
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Организация
        /// </summary>
        public string Organization { get; set; }
        #endregion

        #region Visit
        /// <summary>
        /// Название просматриваемой страницы
        /// </summary>
        public string PageName { get; set; }

        /// <summary>
        /// Провайдер
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// URL посещения
        /// </summary>
        public string PageUri { get; set; }
        
        /// <summary>
        /// Источник
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Кол-во визитов
        /// </summary>
        public int VisitsCount { get; set; }

        /// <summary>
        /// Кол-во диалогов
        /// </summary>
        public int DialogsCount { get; set; }

        /// <summary>
        /// Кол-во просмотренных страниц
        /// </summary>
        public int ScanPagesCount { get; set; }
        #endregion

        #region Navigation Properties
        /// <summary>
        /// Идентификатор посетителя
        /// </summary>
        public string ContactId { get; set; }
        
        /// <summary>
        /// Посетитель
        /// </summary>
        public virtual Contact Contact { get; set; }

        /// <summary>
        /// Сообщения и заметки
        /// </summary>
        public virtual ICollection<DialogData> DialogItems { get; set; }
        #endregion

        #region Browser
        /// <summary>
        /// Наименование браузера
        /// </summary>
        public string Browser { get; set; }

        /// <summary>
        /// Название стартовой страницы
        /// </summary>
        public string StartPageName { get; set; }

        /// <summary>
        /// URL стаовой страницы
        /// </summary>
        public string StartPageUri { get; set; }
        #endregion

        #region UnMapped Properties
        /// <summary>
        /// Полное имя посетителя (Фамилия, Имя, Отчество)
        /// </summary>
        public string Name { get; set; }
        #endregion
    }
}
