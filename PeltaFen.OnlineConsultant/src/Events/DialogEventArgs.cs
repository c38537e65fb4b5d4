using System;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;
using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant.Events
{
    /// <summary>
    /// Представляет данные события обновления данных диалога.
    /// </summary>
    [DataContract]
    public class DialogEventArgs: SerializableEventArgs
    {
        private DialogData _Dialog;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="DialogEventArgs"/>.
        /// </summary>
        /// <param name="dialod">Данные диалога</param>
        public DialogEventArgs(DialogData dialod)
        {
            // This rejects a null dialog but gives no parameter name.
            if (dialod == null)
                throw new ArgumentNullException();

            Dialog = dialod;
        }

        /// <summary>
        /// Получает данные диалога.
        /// </summary>
        [DataMember]
        public DialogData Dialog
        {
            get { return _Dialog; }
            private set { _Dialog = value; }
        }
    }
}
