/*
 * Contact subtype describing a person browsing a site. It adds client network details, visit
 * statistics and session state such as the serving operator, the current dialog and presence.
 * SiteId and the Site navigation link each visitor to one Site, and Site exposes a matching
 * Visitors collection. CopyProperties refreshes an existing visitor from another in two stages:
 * the base Contact copy first, then the visitor-only fields.
 */
using System;

namespace PeltaFen.OnlineConsultant.Db.Model
{
    /// <summary>
    /// Посетитель
    /// </summary>
    public class Visitor : Contact
    {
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

        #region Contact
        /// <summary>
        /// Идентификатор обслуживающего оператора
        /// </summary>
        public string OperatorId { get; set; }

        /// <summary>
        /// Идентификатор диалога
        /// </summary>
        public string DialogId { get; set; }

        /// <summary>
        /// Время последнего обнаружения посетителя
        /// </summary>
        public long Presence { get; set; }

        /// <summary>
        /// Состояние посетителя
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// Наименование браузера
        /// </summary>
        public string Browser { get; set; }

        /// <summary>
        /// Идентификатор сайта
        /// </summary>
        public string SiteId { get; set; }
        
        /// <summary>
        /// Дата и время последнего обновления
        /// </summary>
        public DateTime Updated { get; set; }
	    #endregion

        #region Navigation Properties
        /// <summary>
        /// Сайт
        /// </summary>
        public virtual Site Site { get; set; }
        #endregion

        /// <summary>
        /// Копирует свойства указанного объекта в текущий объект
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> равна null</exception>
        public override void CopyProperties(Contact source)
        {
            // The base call throws ArgumentNullException on a null source before any field here is
            // assigned, and it copies Name.
            base.CopyProperties(source);

            // A source that is a plain Contact rather than a Visitor is accepted; only its Name
            // reaches this object, and every visitor field keeps its value.
            var visitor = source as Visitor;
            if (visitor == null)
                return;

            // Every scalar visitor field is copied, while Id, ContactId, the Site navigation and
            // the inherited collections stay as they are on this object.
            IpAddress = visitor.IpAddress;
            Location = visitor.Location;
            Organization = visitor.Organization;
            PageName = visitor.PageName;
            Provider = visitor.Provider;
            PageUri = visitor.PageUri;
            Source = visitor.Source;
            VisitsCount = visitor.VisitsCount;
            DialogsCount = visitor.DialogsCount;
            ScanPagesCount = visitor.ScanPagesCount;
            OperatorId = visitor.OperatorId;
            DialogId = visitor.DialogId;
            Presence = visitor.Presence;
            Status = visitor.Status;
            Browser = visitor.Browser;
            // SiteId is copied but the Site navigation is not, so after a copy Site may refer to a
            // different site than SiteId names.
            SiteId = visitor.SiteId;
            Updated = visitor.Updated;
        }
    }
}
