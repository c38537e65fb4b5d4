/*
 * Holds one log event's type, time and message and notifies listeners around each real change to
 * them: PropertyChanging fires before the field is written and PropertyChanged after. Constructors
 * fill the backing fields directly, so creating an entry raises no events. DateTime and Message
 * have protected setters, so after construction outside code can change only Type, while
 * subclasses can rewrite the other two.
 */
using System;
using System.ComponentModel;

namespace PelsaVo.EventLogger
{
    [Serializable()]
    public class EventData : INotifyPropertyChanged
    {
        // 想定されるイベント種別単位でサブクラスを定義するのは・・・
        //   何の為のイベントデータ化なのか分からなくなってしまう。

        #region プロパティ、メンバ

        private EventType _Type;
        /// <summary>
        /// EventId項目に書き込む値を取得または設定します
        /// </summary>
        public EventType Type
        {
            get { return _Type; }
            set
            {
                // Assigning the value already held returns early, so listeners hear nothing for a
                // no-op assignment.
                if (_Type == value) return;
                // Raised before the write so a handler still reads the old value; the later event
                // lets it read the new one.
                RaisePropertyChangingEvent("Type");
                _Type = value;
                RaisePropertyChangedEvent("Type");
            }
        }

        private DateTime _DateTime;
        /// <summary>
        /// Timeスタンプ項目に書き込む値を取得または設定します
        /// </summary>
        public DateTime DateTime
        {
            get { return _DateTime; }
            protected set
            {
                if (_DateTime == value) return;
                RaisePropertyChangingEvent("DateTime");
                _DateTime = value;
                RaisePropertyChangedEvent("DateTime");
            }
        }

        private string _Message;
        /// <summary>
        /// Messag項目に書き込む値を取得または設定します
        /// </summary>
        public string Message
        {
            get { return _Message; }
            protected set
            {
                // String equality compares content, so assigning an equal but separate string
                // raises no events.
                if (_Message == value) return;
                RaisePropertyChangingEvent("Message");
                _Message = value;
                RaisePropertyChangedEvent("Message");
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// ただ一つのフルコンストラクタ。
        /// </summary>
        public EventData(EventType type, DateTime date_time, String message)
        {
            // Writing fields rather than properties keeps construction silent.
            this._Type = type;
            this._DateTime = date_time;
            this._Message = message;
        }
        /// <summary>
        /// Type defaults to EventType.Other.
        /// </summary>
        public EventData(DateTime date_time, String message)
            : this(EventType.Other, date_time, message) { }
        /// <summary>
        /// 現在時刻、EventType.Otherで初期化
        /// </summary>
        public EventData(String message)
            : this(EventType.Other, DateTime.Now, message) { }
        /// <summary>
        /// 指定の種別、
        /// 現在時刻で初期化
        /// </summary>
        public EventData(EventType type, String message)
            : this(type, DateTime.Now, message) { }
        #endregion
        #region INotifyPropertyChangedImpl

        [field: NonSerialized]
        public event PropertyChangingEventHandler PropertyChanging;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a subclass can change how or whether notifications go out.
        /// </summary>
        protected virtual void RaisePropertyChangingEvent(string propertyName)
        {
            // With no subscriber the event is null and nothing is raised.
            if (PropertyChanging != null)
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
        }
        protected virtual void RaisePropertyChangedEvent(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
