using System;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.Events
{
    /// <summary>
    /// A received entity of a known type, for the typed events of the connection manager.
    /// </summary>
    [DataContract]
    public class EntityEventArgs<T> : SerializableEventArgs where T : EntityData
    {
        public EntityEventArgs(T entity)
        {
            if (entity == null) throw new ArgumentNullException();
            Entity = entity;
        }

        [DataMember]
        public T Entity { get; private set; }
    }
}
