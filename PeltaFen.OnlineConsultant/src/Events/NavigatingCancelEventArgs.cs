using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common;

namespace PeltaFen.OnlineConsultant.Events
{
    /// <summary>
    /// Представляет данные о событиях перехвата операций навигации.
    /// </summary>
    [DataContract]
    class NavigatingCancelEventArgs: CancelEventArgs
    {
        private Uri _Uri;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="NavigatingCancelEventArgs"/>.
        /// </summary>
        /// <param name="uri">Навигационный Uri, к которой осуществляется переход</param>
        public NavigatingCancelEventArgs(Uri uri)
            : this(uri, false)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="NavigatingCancelEventArgs"/>.
        /// </summary>
        /// <param name="uri">Навигационный Uri, к которой осуществляется переход</param>
        /// <param name="cancel">Значение, указывающее, отменен ли переход</param>
        public NavigatingCancelEventArgs(Uri uri, bool cancel)
            : base(cancel)
        {
            // Both constructors pass through this check, so Uri is never null. The cancel flag
            // itself is kept by CancelEventArgs.
            if (uri == null)
                throw new ArgumentNullException("uri");

            Uri = uri;
        }

        /// <summary>
        /// Получает Uri, к которому выполняется переход.
        /// </summary>
        [DataMember]
        public Uri Uri
        {
            get { return _Uri; }
            private set { _Uri = value; }
        }

        /// <summary>
        /// Возвращает строковое представление объекта.
        /// </summary>
        public override string ToString()
        {
            // The text form is the JSON serialization of this object, so its data-member Uri is
            // included.
            return SafeJsonSerializer.Serialize(this);
        }
    }
}
