using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет список доступных посетителей с веб-сайтов.
    /// Используется при отправке и получении команды 'system:visitors'.
    /// </summary>
    [DataContract]
    public class VisitorListData: SiteListData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        IEnumerable<VisitorData> _Visitors;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="VisitorListData"/>.
        /// </summary>
        public VisitorListData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="VisitorListData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public VisitorListData(String id): base(id, DateTime.Now) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="VisitorListData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public VisitorListData(String id, DateTime created): base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Список посетителей.
        /// </summary>
        [DataMember]
        public IEnumerable<VisitorData> Visitors {
            // Visitors is separate from the inherited Sites list; either may be null.
            get => _Visitors;
            set {
                if (value == _Visitors) return;
                RaisePropertyChangingEvent(nameof(Visitors));
                _Visitors = value;
                RaisePropertyChangedEvent(nameof(Visitors));
            }
        }

        #endregion
    }
}
