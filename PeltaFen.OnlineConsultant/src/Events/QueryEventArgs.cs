using System;
using System.Linq;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;

namespace PeltaFen.OnlineConsultant.Events
{
    /// <summary>
    /// Представляет данные о событии получения на результата запроса.
    /// </summary>
    /// <typeparam name="T">Тип возвращаемых объектов в запросе</typeparam>
    [DataContract]
    class QueryEventArgs<T>: SerializableEventArgs
    {
        private IQueryable<T> _Query;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="QueryEventArgs&lt;T&gt;"/>.
        /// </summary>
        /// <param name="query">Результат запроса</param>
        public QueryEventArgs(IQueryable<T> query)
        {
            // Assigning through the property applies its null check, so a null query throws
            // already in the constructor.
            Query = query;
        }

        /// <summary>
        /// Получает или задает результат запроса, полученного в результате вызова события.
        /// </summary>
        [DataMember]
        public IQueryable<T> Query
        {
            get { return _Query; }
            set
            {
                // The setter is public so handlers can replace the query, but they can never set
                // it to null.
                if (value == null)
                    throw new ArgumentNullException();

                _Query = value;
            }
        }
    }
}
