/*
 * Holds what is known about one site visitor as serializable properties: browser, current and
 * start pages, counts, presence time, network details, origin and status. Each setter ignores a
 * value equal to the current one; otherwise it raises the changing event, stores the value, then
 * raises the changed event. Copy overwrites all fifteen fields from another instance in one pass
 * without raising any events. Clone returns a shallow copy, and ClientInfo extends both to cover
 * its name.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PelsaVo.Shared;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    /// <summary>
    /// Информациия о посетителе.
    /// </summary>
    [DataContract]
    public class VisitorInfo : NotifyingData, ICloneable
    {
        private string _Browser;
        private string _PageName;
        private string _PageUri;
        private int _DialogsCount;
        /// <summary>
        /// The explicit zero equals the TimeSpan default, so a new visitor starts with no presence
        /// time.
        /// </summary>
        private TimeSpan _TimeOfPresence = TimeSpan.Zero; // время присутствия
        private string _IpAddress;
        private string _Location;
        private string _Organization;
        private string _Provider;
        private int _ScanPagesCount;
        private string _Source;
        private int _VisitsCount;
        /// <summary>
        /// Holds the default VisitorStatusType value until Status is set or Copy runs.
        /// </summary>
        private VisitorStatusType _Status;
        private string _StartPageName;
        private string _StartPageUri;

        /// <summary>
        /// Браузер, который использует посетитель.
        /// </summary>
        [DataMember]
        public string Browser
        {
            get { return _Browser; }
            set
            {
                // String equality here is ordinal and case-sensitive, so "Firefox" replacing
                // "firefox" counts as a change and raises both events.
                if (value == _Browser)
                {
                    return;
                }
                // The changing event comes before the store, so a handler reading the getter then
                // sees the old value. The changed event comes after, so a handler then sees the
                // new one.
                RaisePropertyChangingEvent("Browser");
                _Browser = value;
                RaisePropertyChangedEvent("Browser");
            }
        }

        /// <summary>
        /// Текущая просматриваемая страница.
        /// </summary>
        [DataMember]
        public string PageName
        {
            get { return _PageName; }
            set
            {
                if (value == _PageName)
                {
                    return;
                }
                RaisePropertyChangingEvent("PageName");
                _PageName = value;
                RaisePropertyChangedEvent("PageName");
            }
        }

        /// <summary>
        /// UI текущей просматриваемой страницы.
        /// </summary>
        [DataMember]
        public string PageUri
        {
            get { return _PageUri; }
            set
            {
                if (value == _PageUri)
                {
                    return;
                }
                RaisePropertyChangingEvent("PageUri");
                _PageUri = value;
                RaisePropertyChangedEvent("PageUri");
            }
        }

        /// <summary>
        /// Количество диалогов, которые он вел совсемпи операторами.
        /// </summary>
        [DataMember]
        public int DialogsCount
        {
            get { return _DialogsCount; }
            set
            {
                // No range check is made; going from 3 to -1 is stored and announced like any
                // other change.
                if (value == _DialogsCount)
                {
                    return;
                }
                RaisePropertyChangingEvent("DialogsCount");
                _DialogsCount = value;
                RaisePropertyChangedEvent("DialogsCount");
            }
        }

        /// <summary>
        /// Продолжительность присутствия посетителя.
        /// </summary>
        [DataMember]
        public TimeSpan TimeOfPresence
        {
            get { return _TimeOfPresence; }
            set
            {
                // TimeSpan equality compares ticks, so 90 seconds replacing 1 minute 30 seconds is
                // the same value and raises nothing.
                if (value == _TimeOfPresence)
                {
                    return;
                }
                RaisePropertyChangingEvent("TimeOfPresence");
                _TimeOfPresence = value;
                RaisePropertyChangedEvent("TimeOfPresence");
            }
        }

        /// <summary>
        /// Ip-адрес посетителя.
        /// </summary>
        [DataMember]
        public string IpAddress
        {
            get { return _IpAddress; }
            set
            {
                // The address is kept as text with no format check.
                if (value == _IpAddress)
                {
                    return;
                }
                RaisePropertyChangingEvent("IpAddress");
                _IpAddress = value;
                RaisePropertyChangedEvent("IpAddress");
            }
        }

        /// <summary>
        /// Местоположение посетителя.
        /// </summary>
        [DataMember]
        public string Location
        {
            get { return _Location; }
            set
            {
                if (value == _Location)
                {
                    return;
                }
                RaisePropertyChangingEvent("Location");
                _Location = value;
                RaisePropertyChangedEvent("Location");
            }
        }

        /// <summary>
        /// Название компании, в которой работает посетитель.
        /// </summary>
        [DataMember]
        public string Organization
        {
            get { return _Organization; }
            set
            {
                if (value == _Organization)
                {
                    return;
                }
                RaisePropertyChangingEvent("Organization");
                _Organization = value;
                RaisePropertyChangedEvent("Organization");
            }
        }

        /// <summary>
        /// Провайдер посетителя.
        /// </summary>
        [DataMember]
        public string Provider
        {
            get { return _Provider; }
            set
            {
                if (value == _Provider)
                {
                    return;
                }
                RaisePropertyChangingEvent("Provider");
                _Provider = value;
                RaisePropertyChangedEvent("Provider");
            }
        }

        /// <summary>
        /// Количество просмотренных этим посетителем страниц.
        /// </summary>
        [DataMember]
        public int ScanPagesCount
        {
            get { return _ScanPagesCount; }
            set
            {
                if (value == _ScanPagesCount)
                {
                    return;
                }
                RaisePropertyChangingEvent("ScanPagesCount");
                _ScanPagesCount = value;
                RaisePropertyChangedEvent("ScanPagesCount");
            }
        }

        /// <summary>
        /// С какого сайта пришел посетитель.
        /// </summary>
        [DataMember]
        public string Source
        {
            get { return _Source; }
            set
            {
                if (value == _Source)
                {
                    return;
                }
                RaisePropertyChangingEvent("Source");
                _Source = value;
                RaisePropertyChangedEvent("Source");
            }
        }

        /// <summary>
        /// Количество посещений сайта посетителем.
        /// </summary>
        [DataMember]
        public int VisitsCount
        {
            get { return _VisitsCount; }
            set
            {
                // For example, setting 5 when the count is already 5 raises nothing, while 5 to 6
                // raises changing and then changed once each.
                if (value == _VisitsCount)
                {
                    return;
                }
                RaisePropertyChangingEvent("VisitsCount");
                _VisitsCount = value;
                RaisePropertyChangedEvent("VisitsCount");
            }
        }

        /// <summary>
        /// Текущий статус посетителя.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public VisitorStatusType Status
        {
            // With Json.NET, the StringEnumConverter attribute writes the status as its member
            // name rather than its number. TypeConverter.ToVisitorStatus maps those names back in
            // any letter case and throws FormatException for other text.
            get { return _Status; }
            set
            {
                // Enum values compare by their underlying number.
                if (value == _Status)
                {
                    return;
                }
                RaisePropertyChangingEvent("Status");
                _Status = value;
                RaisePropertyChangedEvent("Status");
            }
        }

        /// <summary>
        /// Страница, с которой начал сайт посетитель.
        /// </summary>
        [DataMember]
        public string StartPageName
        {
            get { return _StartPageName; }
            set
            {
                // The start page is set independently of PageName and PageUri; nothing in this
                // class keeps the two pairs consistent.
                if (value == _StartPageName)
                {
                    return;
                }
                RaisePropertyChangingEvent("StartPageName");
                _StartPageName = value;
                RaisePropertyChangedEvent("StartPageName");
            }
        }

        /// <summary>
        /// Уи страницы, с которой начал сайт посетитель.
        /// </summary>
        [DataMember]
        public string StartPageUri
        {
            get { return _StartPageUri; }
            set
            {
                if (value == _StartPageUri)
                {
                    return;
                }
                RaisePropertyChangingEvent("StartPageUri");
                _StartPageUri = value;
                RaisePropertyChangedEvent("StartPageUri");
            }
        }

        /// <summary>
        /// A null other throws NullReferenceException on the first field read, before any field
        /// here changes.
        /// </summary>
        public virtual void Copy(VisitorInfo other)
        {
            // Assigning fields rather than properties means handlers bound to this instance get no
            // notification of the copied values.
            _Browser = other._Browser;
            _PageName = other._PageName;
            _PageUri = other._PageUri;
            _StartPageName = other._StartPageName;
            _StartPageUri = other._StartPageUri;
            _DialogsCount = other._DialogsCount;
            _IpAddress = other._IpAddress;
            _Location = other._Location;
            // Reading through the getter returns the same field, so the result matches a direct
            // field copy.
            _Organization = other.Organization;
            _Provider = other._Provider;
            _Source = other._Source;
            _VisitsCount = other._VisitsCount;
            _ScanPagesCount = other._ScanPagesCount;
            _TimeOfPresence = other._TimeOfPresence;
            _Status = other._Status;
        }

        #region ICloneable Members

        public virtual object Clone()
        {
            // All fields here are strings, integers, a TimeSpan or an enum, so the shallow copy
            // holds the same values without shared mutable state from this class.
            var newInstance = (VisitorInfo)MemberwiseClone();
            return newInstance;
        }
        #endregion

    }
}
