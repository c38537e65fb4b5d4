/*
 * A log entry whose message can grow. Accumulate appends text through the inherited protected
 * Message setter, so every append raises the change notifications.
 */
using System;

namespace PelsaVo.EventLogger
{
    [Serializable()]
    public class AccEventData : EventData
    {
        /// <summary>
        /// 型パラメータありのeventDataをインスタンス化。
        /// </summary>
        public AccEventData(EventType type, DateTime date_time, String message)
            : base(type, date_time, message) { }
        public AccEventData(DateTime date_time, String message)
            : base(date_time, message) { }
        public AccEventData(String message)
            : base(message) { }
        public AccEventData(EventType type, String message)
            : base(type, message) { }

        /// <summary>
        /// eventDataのメッセージにmessageを加える
        /// </summary>
        public void Accumulate(string message)
        {
            // Concatenation treats a null message as empty. For example, "a" then Accumulate("b")
            // gives "ab". Appending "" leaves the value equal, so no events fire.
            Message += message;
        }
    }
}
