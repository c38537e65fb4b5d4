using System.Runtime.Serialization;
using Evrolor.OnlineConsultant.Common.Events;
using PeltaFen.OnlineConsultant.Communication;

namespace PeltaFen.OnlineConsultant.Events
{
    /// <summary>
    /// The new authorization state of the connection, with an optional reason; the counterpart of
    /// <see cref="ConnectionChangedEventArgs"/>.
    /// </summary>
    [DataContract]
    public class AuthorizationChangedEventArgs : SerializableEventArgs
    {
        // Constructor
        public AuthorizationChangedEventArgs(AuthorizationStateType state, string reason = null)
        {
            AuthorizationState = state;
            Reason = reason;
        }

        // Properties
        [DataMember]
        public AuthorizationStateType AuthorizationState { get; private set; }
        [DataMember]
        public string Reason { get; private set; }
    }
}
