using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant.Events
{
    /// <summary>
    /// Представляет коллекцию данных события обработки сущности в диалоге.
    /// </summary>
    [DataContract]
    public class EntityCollectionAddedEventArgs: SerializableEventArgs
    {
        private DialogData _Dialog;
        private IEnumerable<EntityData> _Entities;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="EntityCollectionAddedEventArgs"/>.
        /// </summary>
        /// <param name="dialog">Диалог, в котором обрабатываются данные</param>
        /// <param name="entities">Коллекция данных обрабатываемого события</param>
        public EntityCollectionAddedEventArgs(DialogData dialog, IEnumerable<EntityData> entities)
        {
            // Both arguments are required, so a missing dialog and missing entities throw the same
            // unnamed exception.
            if (dialog == null)
                throw new ArgumentNullException();

            if (entities == null)
                throw new ArgumentNullException();

            Dialog = dialog;
            // The sequence is stored as given, not copied, so a lazy or mutable source is read
            // only when a handler enumerates it.
            Entities = entities;
        }

        /// <summary>
        /// Получает диалог, в котором обрабатываются данные.
        /// </summary>
        [DataMember]
        public DialogData Dialog
        {
            get { return _Dialog; }
            private set { _Dialog = value; }
        }

        /// <summary>
        /// Получает коллекцию данных обрабатываемого события.
        /// </summary>
        [DataMember]
        public IEnumerable<EntityData> Entities
        {
            get { return _Entities; }
            private set { _Entities = value; }
        }
    }
}
