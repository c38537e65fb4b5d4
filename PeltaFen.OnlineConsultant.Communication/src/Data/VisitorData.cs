using System;
using System.Runtime.Serialization;

namespace PeltaFen.OnlineConsultant.Communication.Data {
    /// <summary>
    /// Представляет описание посетителя.
    /// </summary>
    [DataContract]
    public class VisitorData: ContactData {
        #region Переменные

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        VisitorInfo _Info;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _OperatorId;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _DialogId;

        /// <summary>
        /// Перегруженное свойство.
        /// </summary>
        String _SiteId;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает новый экземпляр <see cref="VisitorData"/>.
        /// </summary>
        public VisitorData(String id): base(id) { }

        #endregion

        #region Свойства

        /// <summary>
        /// Информация о посетителе.
        /// </summary>
        [DataMember]
        public VisitorInfo Info {
            // Info is compared by reference, so an equal but separate VisitorInfo still raises
            // both events.
            get => _Info;
            set {
                if (value == _Info) return;
                RaisePropertyChangingEvent(nameof(Info));
                _Info = value;
                RaisePropertyChangedEvent(nameof(Info));
            }
        }

        /// <summary>
        /// Идентификатор контакта посетителя.
        /// </summary>
        [DataMember]
        public String OperatorId {
            get => _OperatorId;
            set {
                if (value == _OperatorId) return;
                RaisePropertyChangingEvent(nameof(OperatorId));
                _OperatorId = value;
                RaisePropertyChangedEvent(nameof(OperatorId));
            }
        }

        /// <summary>
        /// Идентификатор диалога посетителя и оператора.
        /// </summary>
        [DataMember]
        public String DialogId {
            get => _DialogId;
            set {
                if (value == _DialogId) return;
                RaisePropertyChangingEvent(nameof(DialogId));
                _DialogId = value;
                RaisePropertyChangedEvent(nameof(DialogId));
            }
        }

        /// <summary>
        /// Идентификатор сайта посетителя.
        /// </summary>
        [DataMember]
        public String SiteId {
            get => _SiteId;
            set {
                if (value == _SiteId) return;
                RaisePropertyChangingEvent(nameof(SiteId));
                _SiteId = value;
                RaisePropertyChangedEvent(nameof(SiteId));
            }
        }

        #endregion

        #region Методы

        /// <inheritdoc />
        public override void Copy(ContactData other) {
            // The base copy runs first; visitor-only fields are copied only when other is a
            // VisitorData.
            base.Copy(other);
            if (other is VisitorData op) {
                // DialogId is written to the field and raises no events, while OperatorId and
                // SiteId go through setters and raise them.
                _DialogId = op._DialogId;
                // Info is cloned so the two visitors do not share one mutable object; a null Info
                // on the source is copied as null.
                _Info = (VisitorInfo) op.Info?.Clone();
                OperatorId = op.OperatorId;
                SiteId = op.SiteId;
            }
        }

        #endregion
    }
}
