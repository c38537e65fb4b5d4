using System;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;
using PeltaFen.OnlineConsultant.Communication.Data;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Events {
    /// <summary>
    /// Представляет данные для события добавления, удаления и модификациии контактного листа.
    /// </summary>
    [DataContract]
    public class EntityEventArgs : SerializableEventArgs {
        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="EntityEventArgs"/>.
        /// </summary>
        /// <param name="entity">Элемент списка контактов.</param>
        public EntityEventArgs(EntityData entity) {
            // A null entity is rejected at construction, so handlers can read Entity without a
            // null check.
            if (entity is null) throw new ArgumentNullException();
            Entity = entity;
        }

        #endregion
        #region Свойства

        /// <summary>
        /// Элемент списка контактов.
        /// </summary>
        [DataMember]
        public EntityData Entity { get; private set; }

        #endregion
    }
}
