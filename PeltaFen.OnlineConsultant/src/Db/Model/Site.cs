/*
 * Website entity holding a name, an address, the last update time and a visitor count, along with
 * the set of Visitor records attached to it. CopyProperties overwrites the descriptive fields from
 * another Site and keeps this object's Id and Visitors.
 */
using System;
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant.Db.Model
{
    /// <summary>
    /// Сайт
    /// </summary>
    public class Site
    {
        #region ctor
        /// <summary>
        /// Инициализирует экземпляр объекта
        /// </summary>
        public Site()
        {
            // Visitors starts empty so it can be filled without a null check.
            Visitors = new HashSet<Visitor>();
        }
        #endregion

        /// <summary>
        /// Идентификатор
        /// </summary>
        public string Id { get; set; }
        
        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Адрес
        /// </summary>
        public string Address { get; set; }
        
        /// <summary>
        /// Дата и время последнего обновления
        /// </summary>
        public DateTime Updated { get; set; }

        /// <summary>
        /// Кол-во просматривающих
        /// </summary>
        /// <remarks>Хранится в БД</remarks>
        public int VisitorsCount { get; set; }

        #region Navigation Properties
        /// <summary>
        /// Гости
        /// </summary>
        public virtual ICollection<Visitor> Visitors { get; set; }
        #endregion

        /// <summary>
        /// Копирует свойства указанного объекта в текущий объект
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="source"/> равна null</exception>
        public virtual void CopyProperties(Site source)
        {
            // Throws before any assignment, so a null source leaves this site unchanged.
            if (source == null)
                throw new ArgumentNullException();

            Name = source.Name;
            Address = source.Address;
            // VisitorsCount is copied as a stored number and is not recomputed from the Visitors
            // collection, so the two can differ.
            VisitorsCount = source.VisitorsCount;
            Updated = source.Updated;
        }
    }
}
