using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Events {
    /// <summary>
    /// Представляет данные для события отправки или получения сообщения.
    /// </summary>
    [DataContract]
    public class MessageEventArgs: SerializableEventArgs {
        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="MessageEventArgs"/>.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        public MessageEventArgs(string message) {
            // The message is stored as given; null is accepted.
            Message = message;
        }

        #endregion
        #region Свойства

        /// <summary>
        /// Текст сообщения.
        /// </summary>
        [DataMember]
        public string Message { get; private set; }

        #endregion
    }
}
