using System;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common;
using Evrolor.OnlineConsultant.Common.Events;

namespace PeltaFen.OnlineConsultant.Events
{
    /// <summary>
    /// Представляет данные о событиях операций навигации.
    /// </summary>
    [DataContract]
    class NavigationEventArgs: SerializableEventArgs
    {
        private Uri _Uri;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="NavigationEventArgs"/>.
        /// </summary>
        /// <param name="uri">Uri, к которому выполняется переход</param>
        public NavigationEventArgs(Uri uri)
        {
            // A null Uri is rejected here, so the Uri property is never null after construction.
            if (uri == null) throw new ArgumentNullException("uri");

            Uri = uri;
        }

        /// <summary>
        /// Получает Uri, к которому выполняется переход.
        /// </summary>
        [DataMember]
        public Uri Uri
        {
            get { return _Uri; }
            // The setter is private, so the Uri cannot change after construction. It is still
            // marked as a data member for serialization.
            private set { _Uri = value; }
        }
    }
}
