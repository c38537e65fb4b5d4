using System;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common;
using PelsaVo.Shared.Events;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Events {
    /// <summary>
    /// Представляет данные для события возникающего при получении ошибки от сервера.
    /// </summary>
    [DataContract]
    public class ErrorEventArgs : ExceptionEventArgs {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _Message;

        #endregion

        #region Constructors
        /// <summary>
        /// Создает новый экземпляр <see cref="ErrorEventArgs"/>.
        /// </summary>
        /// <param name="description">Описание события.</param>
        /// <param name="exception">Связанные с событием исключения.</param>
        public ErrorEventArgs(String description, Exception exception = null): base(exception) {
            // A null description makes Message fall back to the exception text.
            Message = description;
        }

        /// <summary>
        /// Создает новый экземпляр <see cref="ErrorEventArgs"/>.
        /// </summary>
        /// <param name="exception">Связанные с событием исключения.</param>
        public ErrorEventArgs(Exception exception): base(exception) {
            Message = null;
        }

        #endregion
        #region Свойства

        /// <summary>
        /// Описание события.
        /// </summary>
        /// <remarks>
        /// Если описание события не было установлено при создании экземпляра <see cref="ErrorEventArgs"/>
        /// тогда будет возвращено описание <see cref="Exception"/>.
        /// </remarks>
        [DataMember]
        public String Message {
            // With both the description and the exception null, Message returns null.
            get {
                // обрабатываем ситуацию когда пользовательский текст
                // об ошибке не был установлен
                if (_Message is null && Exception != null) {
                    // предполагается что текст исключения будет локализован для
                    // пользовательского интерфейса еще на этапе формирования исключения.
                    return Exception.Message;
                }
                // возвращаем сообщение об ошибке
                return _Message;
            }
            // The private setter keeps Message fixed after construction apart from
            // deserialization.
            private set => _Message = value;
        }

        #endregion

        #region Методы

        /// <inheritdoc />
        public override string ToString() => SafeJsonSerializer.Serialize(this);

        #endregion
    }
}
