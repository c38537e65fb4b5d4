using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;

namespace PeltaFen.OnlineConsultant.Data.Updaters
{
    /// <summary>
    /// Представляет данные события обновления данных.
    /// </summary>
    /// <typeparam name="TEntity">Тип сущности данных базы данных</typeparam>
    [DataContract]
    public class EntitiesEventArgs<TEntity>: SerializableEventArgs
    {
        private IEnumerable<TEntity> _Entities;

        /// <summary>
        /// Инициализирует содержимое полей экземпляра класса <see cref="EntitiesEventArgs&lt;TEntity&gt;"/> 
        /// значениями по умолчанию.
        /// </summary>
        protected EntitiesEventArgs()
        {
            // A protected path that leaves Entities null, so derived classes can set it later
            // through the protected setter.
            Entities = null;
        }

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="EntitiesEventArgs&lt;TEntity&gt;"/>.
        /// </summary>
        /// <param name="entities">Данные об объектах обновления</param>
        public EntitiesEventArgs(IEnumerable<TEntity> entities)
        {
            // The public constructor requires a non-null sequence, so only the protected path
            // allows Entities to be null.
            if (entities == null)
                throw new ArgumentNullException();

            Entities = entities;
        }

        /// <summary>
        /// Получает данные об объектах обновления.
        /// </summary>
        [DataMember]
        public IEnumerable<TEntity> Entities
        {
            get { return _Entities; }
            protected set { _Entities = value; }
        }
    }
}
