using System;
using System.Runtime.Serialization;

namespace PeltaFen.OnlineConsultant.Events
{
    /// <summary>
    /// Представляет данные о событиях ошибок навигации.
    /// </summary>
    [DataContract]
    class NavigationFailedEventArgs: NavigationEventArgs
    {
        private Exception _Exception;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="NavigationFailedEventArgs"/>.
        /// </summary>
        /// <param name="uri">Навигационный Uri, к которой осуществляется переход</param>
        /// <param name="exception">Объект <see cref="Exception"/> для навигации</param>
        public NavigationFailedEventArgs(Uri uri, Exception exception)
            : base(uri)
        {
            // The reported parameter name matches the argument name.
            if (exception == null)
                throw new ArgumentNullException("exception");

            // The base constructor has already rejected a null Uri, so after construction both the
            // Uri and the exception are always set.
            Exception = exception;
        }

        /// <summary>
        /// Получает объект <see cref="Exception"/> для навигации.
        /// </summary>
        [DataMember]
        public Exception Exception
        {
            get { return _Exception; }
            private set { _Exception = value; }
        }
    }
}
