using System;
using System.Runtime.Serialization;
using PelsaVo.Shared;

// ReSharper disable CheckNamespace
namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет описание сайта.
    /// Используется при отправки и получении команды 'system:site'.
    /// </summary>
    [DataContract]
    public class SiteData: NotifyingData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _Name;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        Int32 _VisitorsCount;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _Id;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _Address;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает экземпляр <see cref="SiteData"/>.
        /// </summary>
        public SiteData() : base() { }

        #endregion

        #region Свойства

        /// <summary>
        /// Наименование сайта.
        /// </summary>
        [DataMember]
        public String Name {
            // Name, VisitorsCount, Id and Address notify only when the new value differs from the
            // stored one.
            get => _Name;
            set {
                if (value == _Name) return;
                RaisePropertyChangingEvent(nameof(Name));
                _Name = value;
                RaisePropertyChangedEvent(nameof(Name));
            }
        }
        /// <summary>
        /// Количество посетителей на сайте.
        /// </summary>
        [DataMember]
        public Int32 VisitorsCount {
            get => _VisitorsCount;
            set {
                if (value == _VisitorsCount) return;
                RaisePropertyChangingEvent(nameof(VisitorsCount));
                _VisitorsCount = value;
                RaisePropertyChangedEvent(nameof(VisitorsCount));
            }
        }
        /// <summary>
        /// Идентификатор сайта.
        /// </summary>
        [DataMember]
        public String Id {
            get => _Id;
            set {
                if (value == _Id) return;
                RaisePropertyChangingEvent(nameof(Id));
                _Id = value;
                RaisePropertyChangedEvent(nameof(Id));
            }
        }

        /// <summary>
        /// Адрес сайта.
        /// </summary>
        [DataMember]
        public String Address {
            get => _Address;
            set {
                if (value == _Address) return;
                RaisePropertyChangingEvent(nameof(Address));
                _Address = value;
                RaisePropertyChangedEvent(nameof(Address));
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Копирует данные из другого экземпляра <see cref="SiteData"/>.
        /// </summary>
        /// <param name="other">Исходный экземпляр.</param>
        public virtual void Copy(SiteData other) {
            // Copy writes the backing fields directly, so no change events are raised for the
            // copied values.
            if (other is null) throw new ArgumentNullException();
            // Id is not copied, so the target keeps its own identifier.
            _Name = other._Name;
            _Address = other._Address;
            _VisitorsCount = other._VisitorsCount;
        }

        #endregion
    }
}
