using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет список доступных сайтов.
    /// Используется при отправке и получении команды 'system:sites'.
    /// </summary>
    [DataContract]
    public class SiteListData: SystemRequestData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        IEnumerable<SiteData> _Sites;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="SiteListData"/>.
        /// </summary>
        public SiteListData() { }

        /// <summary>
        /// Создает новый экземпляр <see cref="SiteListData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        public SiteListData(String id): base(id, DateTime.Now) { }

        /// <summary>
        /// Создает новый экземпляр <see cref="SiteListData"/>.
        /// </summary>
        /// <param name="id">Уникальный идентификатор элемента.</param>
        /// <param name="created">Название источника из которого получен элемент.</param>
        public SiteListData(String id, DateTime created): base(id, created) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Список сайтов.
        /// </summary>
        [DataMember]
        public IEnumerable<SiteData> Sites {
            // Comparison is by reference; a different sequence with the same sites still notifies.
            get => _Sites;
            set {
                if (value == _Sites) return;
                RaisePropertyChangingEvent(nameof(Sites));
                _Sites = value;
                RaisePropertyChangedEvent(nameof(Sites));
            }
        }

        #endregion
    }
}
