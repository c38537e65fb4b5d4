using System;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Events {
    /// <summary>
    /// Представляет данные для события процесса входа пользователя в систему.
    /// </summary>
    [DataContract]
    public class LoginEventArgs: SerializableEventArgs {
        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="LoginEventArgs"/>.
        /// </summary>
        /// <param name="user_id">Адрес подключения.</param>
        public LoginEventArgs(String user_id) {
            // Both null and empty user ids are rejected, so UserId is never empty.
            if (String.IsNullOrEmpty(user_id)) throw new ArgumentException();
            UserId = user_id;
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Асресс подключения.
        /// </summary>
        [DataMember]
        public String UserId { get; private set; }

        #endregion
    }
}
