using System;
using System.Runtime.Serialization;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    /// <summary>
    /// End dialog data.
    /// </summary>
    [DataContract]
    public class EndDialogNotificationData : NotificationData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndDialogNotificationData"/> class.
        /// </summary>
        public EndDialogNotificationData()
        {
            // Each constructor sets the same event name, so every instance reports end_dialog
            // however it is built.
            Event = "end_dialog";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndDialogNotificationData"/> class.
        /// </summary>
        /// <param name="id">
        /// Id of message.
        /// </param>
        public EndDialogNotificationData(string id)
            : base(id)
        {
            // Base constructor runs first, so this assignment overrides any event it set.
            Event = "end_dialog";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EndDialogNotificationData"/> class.
        /// </summary>
        /// <param name="id">
        /// Id of message.
        /// </param>
        /// <param name="created">
        /// Creation date.
        /// </param>
        public EndDialogNotificationData(string id, DateTime created)
            : base(id, created)
        {
            Event = "end_dialog";
        }
    }
}
